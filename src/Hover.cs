/*
 * Empty MonoBehaviour with no fields and empty Start and Update methods.
 */
using UnityEngine;

public class Hover : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
