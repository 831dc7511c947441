using UnityEngine;

/// <summary>
/// An entry of the pause menu, its highlight shown while it is selected.
/// </summary>
public class MenuItem : MonoBehaviour
{
    [SerializeField] private GameObject _highlight;

    public void Deactivate()
    {
        _highlight.SetActive(false);
    }
}
