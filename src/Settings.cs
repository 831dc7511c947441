using UnityEngine;

/// <summary>
/// The scene's settings: whether this is a debug build, and which controller's prompts to show.
/// </summary>
public class Settings : MonoBehaviour
{
    public static Settings instance;

    [SerializeField] private bool _debug;
    [SerializeField] private ControlType _currentControlType;

    public bool Debug => _debug;
    public ControlType CurrentControlType => _currentControlType;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        if (instance != this)
        {
            Destroy(gameObject);
        }
    }
}
