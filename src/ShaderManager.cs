using UnityEngine;

/// <summary>
/// Drives the darkness of being underground through a threshold on the screen material: 1 above
/// ground, 0 below.
/// </summary>
public class ShaderManager : MonoBehaviour
{
    [SerializeField] private Material _material;

    public void UpdateThresholds(float t)
    {
        _material.SetFloat("_threshold", t);
    }
}
