using System;
using UnityEngine;

/// <summary>
/// A backdrop object and the Background it shows.
/// </summary>
[Serializable]
public class BackgroundData
{
    public GameObject Object;
    public Background BackgroundType;
}
