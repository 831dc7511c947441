using UnityEngine;

/// <summary>
/// A room: the player entering its trigger moves the camera to its bounds and makes it the current
/// room, with its contents spawned afresh from their template.
/// </summary>
public class SceneTrigger : PlayerTrigger
{
    [SerializeField] private Vector2Int _mins;
    [SerializeField] private Vector2Int _maxs;
    [SerializeField] private bool _aboveGround;
    [SerializeField] private Zone _zone;
    [SerializeField] private Vector3 _cameraOffset;
    [SerializeField] private AudioClip _music;
    [SerializeField] private int _elevation;
    [SerializeField] private GameObject _contents;

    private GameObject _spawnedContents;

    protected override void OnPlayerEnter()
    {
        if (CameraFollow.instance.TransitionScene(_mins, _maxs, this, _aboveGround, _zone, _cameraOffset))
        {
            ResetScene();
            GameManager.instance.NewScene(name, true, _music, _elevation, this);
        }
    }

    public void OnDeactivate()
    {
        _spawnedContents.SetActive(false);
    }

    public void ResetScene()
    {
        Destroy(_spawnedContents);
        _spawnedContents = Instantiate(_contents);
    }
}
