using System;
using UnityEngine;

/// <summary>
/// A zone's four-colour palette.
/// </summary>
[Serializable]
public class ZoneData
{
    public Zone Zone;
    public Color Color1;
    public Color Color2;
    public Color Color3;
    public Color Color4;
}
