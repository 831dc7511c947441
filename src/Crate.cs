using UnityEngine;

/// <summary>
/// Placeholder behaviour with no logic.
/// </summary>
public class Crate : MonoBehaviour
{
    private void Start()
    {
    
    }

    // Update is called once per frame
    private void Update()
    {
    
    }
}
