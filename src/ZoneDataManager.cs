using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the scene's zones and their palettes.
/// </summary>
public class ZoneDataManager : MonoBehaviour
{
    [SerializeField] private List<ZoneData> _zones;

    public ZoneData GetZoneData(Zone zone)
    {
        return _zones.Find(data => data.Zone == zone);
    }
}
