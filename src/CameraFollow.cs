/*
 * Runs a 2D follow camera. Each LateUpdate either plays a timed scene transition or eases toward a
 * target through a dead zone. It then clamps the position to room bounds, adds a decaying Perlin
 * shake and snaps the child camera to a 1/16 grid. TransitionScene sets new bounds, freezes
 * Time.timeScale and records start and end points. LateUpdate animates the camera, player,
 * darkness thresholds and zone material colours on unscaled time until FinishSceneTransition snaps
 * to the final values and restores the time scale.
 */
using System;
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public static CameraFollow instance;
    public GameObject target;
    public Transform targetPivot;
    public float horizontalBound;
    public float verticleBound;
    private Vector2 lookOffset;

    [SerializeField] private float minX;
    [SerializeField] private float maxX;
    [SerializeField] private float minY;
    [SerializeField] private float maxY;
    [SerializeField] private float m_XPadding;
    [SerializeField] private float m_YPadding;
    /// <summary>
    /// Alternate bounds per axis: when the matching flag is set, GetClampedValue uses these in
    /// place of minX..maxY, and TransitionScene leaves them untouched.
    /// </summary>
    [SerializeField] private float overwriteMinX;
    [SerializeField] private float overwriteMaxX;
    [SerializeField] private float overwriteMinY;
    [SerializeField] private float overwriteMaxY;
    [SerializeField] private bool overwriteConstrainX;
    [SerializeField] private bool overwriteConstrainY;
    [SerializeField] private float _previewSpeed;
    private bool _previewingRoom;

    /// <summary>
    /// Fraction of the remaining gap closed each frame by the dead-zone follow in LateUpdate, with
    /// no deltaTime factor.
    /// </summary>
    [Range(0, 1)]
    public float cameraSpeed;
    public float shakeSpeed;
    /// <summary>
    /// Recomputed every LateUpdate from the shake timing fields, so a value set in the inspector
    /// only lasts until the first frame.
    /// </summary>
    public float shakeIntensity;
    public float shakeDampening;
    public GameObject cam;
    public Camera cameraComponent;

    float shakeStart;
    float shakeDuration;
    float shakeScale;
    /// <summary>
    /// Shake speed captured in Start; Shake falls back to it when given a speed below 0.01.
    /// </summary>
    float shakeSpeedRegular;

    /// <summary>
    /// TransitionScene compares the new room's flag against this to decide whether a darkness
    /// transition plays.
    /// </summary>
    bool _aboveGround = true;

    Vector3 m_TempVector;

    /// <summary>
    /// Keeps the first instance; any later one destroys its whole GameObject, not only this
    /// component.
    /// </summary>
    private void Awake() {
        if (instance == null) {
            instance = this;
        }
        if (instance != this) {
            Destroy(this.gameObject);
        }
    }

    [SerializeField] private Transform _player;

    private Transform _this;

    private bool _sceneTransition;
    private bool _playerTransition;
    private bool _zoneTransition;
    private Vector2 _transitionStart;
    private Vector2 _transitionEnd;
    private Vector2 _playerTransitionStart;
    private Vector2 _playerTransitionEnd;
    /// <summary>
    /// Compared against Time.unscaledTime because the time scale is 0 during a transition.
    /// </summary>
    private float _transitionStartTime;

    /// <summary>
    /// Integer room bounds from the last TransitionScene; a call with the same pair is ignored.
    /// </summary>
    private Vector2Int _currentMins;
    private Vector2Int _currentMaxs;

    private SceneTrigger _currentScene;
    private SceneTrigger _previousScene;

    private bool _darknessTransition;

    private ZoneData _currentZone;
    private ZoneData _previousZone;

    private const float TransitionDuration = .75f;
    /// <summary>
    /// How far below the new room's minY an airborne player may be before the transition pulls them
    /// up to that line.
    /// </summary>
    private const float MinimumPlayerPosition = 3.5f;

    [SerializeField] private Material _material;

    private void Start()
    {
        shakeSpeedRegular = shakeSpeed;
        // Camera.main replaces whatever cameraComponent was assigned, so ChangeCameraSize acts on
        // the main camera.
        cameraComponent = Camera.main;

        _this = transform;
        _gravity = Gravity.instance;
        _gameManager = GameManager.instance;

        _zoneDataManager = _gameManager.ZoneDataManager;
        _currentZone = _zoneDataManager.GetZoneData(Zone.Starting);
        // Zone Color1..Color4 go to _color_4.._color_1 in reverse order, the same mapping the
        // transition and finish code use.
        _material.SetColor("_color_4", _currentZone.Color1);
        _material.SetColor("_color_3", _currentZone.Color2);
        _material.SetColor("_color_2", _currentZone.Color3);
        _material.SetColor("_color_1", _currentZone.Color4);
    }

    private void Update()
    {
    }

    private void LateUpdate() {
        if (_sceneTransition) {
            // InverseLerp clamps to 0..1, so t reaches exactly 1 after 0.75 unscaled seconds. The
            // double SmoothStep steepens the ease: 0.375 s in gives 0.5, and both SmoothSteps keep
            // it at 0.5.
            var transitionT = Mathf.InverseLerp(_transitionStartTime, _transitionStartTime + TransitionDuration, Time.unscaledTime);
            transitionT = Mathf.SmoothStep(0, 1, transitionT);
            transitionT = Mathf.SmoothStep(0, 1, transitionT);

            _this.position = Vector2.Lerp(_transitionStart, _transitionEnd, transitionT);

            if (_playerTransition)
            {
                _player.position = Vector2.Lerp(_playerTransitionStart, _playerTransitionEnd, transitionT);
            }

            if (_darknessTransition)
            {
                // Above ground the threshold rises from 0 to 1; below ground it falls from 1 to 0.
                _gameManager.ShaderManager.UpdateThresholds(_aboveGround ? transitionT : 1 - transitionT);
            }

            if (_zoneTransition)
            {
                _material.SetColor("_color_4", Color.Lerp(_previousZone.Color1, _currentZone.Color1, transitionT));
                _material.SetColor("_color_3", Color.Lerp(_previousZone.Color2, _currentZone.Color2, transitionT));
                _material.SetColor("_color_2", Color.Lerp(_previousZone.Color3, _currentZone.Color3, transitionT));
                _material.SetColor("_color_1", Color.Lerp(_previousZone.Color4, _currentZone.Color4, transitionT));
            }

            if (transitionT >= 1) {
                FinishSceneTransition();
            }
        }
        else {
            // The camera moves on an axis only when the target is more than the bound away, then
            // eases toward the point that puts the target on the bound edge. Example: bound 2,
            // camera x 0, target x 5, cameraSpeed 0.5 gives a gap of -5 < -2, a goal of x 3 and a
            // new x of 1.5.
            if (transform.position.x - target.transform.position.x < -horizontalBound) {
                _this.position =
                    Vector3.Lerp(transform.position,
                        new Vector3(target.transform.position.x - horizontalBound, _this.position.y, _this.position.z),
                        cameraSpeed);
            }

            if (transform.position.x - target.transform.position.x > horizontalBound) {
                _this.position =
                    Vector3.Lerp(transform.position,
                        new Vector3(target.transform.position.x + horizontalBound, _this.position.y, _this.position.z),
                        cameraSpeed);
            }

            if (transform.position.y - target.transform.position.y < -verticleBound) {
                _this.position =
                    Vector3.Lerp(transform.position,
                        new Vector3(_this.position.x, target.transform.position.y - verticleBound, _this.position.z),
                        cameraSpeed);
            }

            if (transform.position.y - target.transform.position.y > verticleBound) {
                _this.position =
                    Vector3.Lerp(transform.position,
                        new Vector3(_this.position.x, target.transform.position.y + verticleBound, _this.position.z),
                        cameraSpeed);
            }
        }

        // Skipped during a transition because _transitionEnd was already clamped when the
        // transition began.
        if (!_sceneTransition)
        {
            _this.position = GetClampedValue(_this.position);
        }

        // The shake offset goes on the child camera only, so this transform's follow and clamp
        // math stay free of it. PerlinNoise*2-1 spans about -1..1, scaled by shakeIntensity.
        cam.transform.position = new Vector3(transform.position.x + (Mathf.PerlinNoise(Time.time * shakeSpeed, 0.0f) * 2 - 1) * shakeIntensity, transform.position.y + (Mathf.PerlinNoise(0, Time.time * shakeSpeed) * 2 - 1) * shakeIntensity, -10);

        // Decays linearly from scale/shakeDampening at shakeStart to 0 at shakeStart+duration, so
        // 1 s into a 2 s shake gives half. It is computed after the offset, so it applies next
        // frame.
        shakeIntensity = Mathf.InverseLerp(shakeStart + shakeDuration, shakeStart, Time.time) * (shakeScale / shakeDampening);
        
        // Snaps to multiples of 1/16: x 3.04 becomes Round(48.64)/16 = 49/16 = 3.0625.
        float xRounded = Mathf.Round(cam.transform.position.x * 16) / 16;
        float yRounded = Mathf.Round(cam.transform.position.y * 16) / 16;
        cam.transform.position = new Vector3(xRounded, yRounded, cam.transform.position.z);
    }

    public void FinishSceneTransition()
    {
        // Restores the time scale that TransitionScene set to 0, read from the stored "timescale"
        // preference.
        Time.timeScale = PlayerPrefs.GetFloat("timescale");
        _sceneTransition = false;
        if (_zoneTransition)
        {
            _material.SetColor("_color_4", _currentZone.Color1);
            _material.SetColor("_color_3", _currentZone.Color2);
            _material.SetColor("_color_2", _currentZone.Color3);
            _material.SetColor("_color_1", _currentZone.Color4);
        }
        _zoneTransition = false;

        // The room left behind is deactivated only once the transition has ended.
        if (_previousScene != null)
        {
            _previousScene.OnDeactivate();
        }
        
        // Writing the end values directly gives the same result whether the animation ran or
        // TransitionScene finished at once.
        _this.position = _transitionEnd;

        if (_playerTransition)
        {
            _player.position = _playerTransitionEnd;
        }
        _playerTransition = false;

        if (_darknessTransition)
        {
            _gameManager.ShaderManager.UpdateThresholds(_aboveGround ? 1 : 0);
        }
    }

    /// <summary>
    /// When min equals max on an axis, the camera is locked to that value. Otherwise the range is
    /// shrunk by the padding on both sides. The z of -10 is dropped, because the result is returned
    /// as a Vector2.
    /// On an axis whose overwrite flag is set, the overwrite bounds stand in for these.
    /// </summary>
    public Vector2 GetClampedValue(Vector2 input)
    {
        var output = input;
        float minX = overwriteConstrainX ? overwriteMinX : this.minX;
        float maxX = overwriteConstrainX ? overwriteMaxX : this.maxX;
        float minY = overwriteConstrainY ? overwriteMinY : this.minY;
        float maxY = overwriteConstrainY ? overwriteMaxY : this.maxY;

        // Exact float equality, so only bounds set to the same value lock the axis.
        if (minX == maxX) {
            output = new Vector3(minX, output.y, -10);
        }
        else {
            // Example: minX 0, maxX 29 and m_XPadding 2 clamp x to 2..27, so x 30 becomes 27.
            output = new Vector3(Mathf.Clamp(output.x, minX + m_XPadding, maxX - m_XPadding), output.y, -10);
        }

        if (minY == maxY) {
            output = new Vector3(output.x, minY, -10);
        }
        else {
            output = new Vector3(output.x, Mathf.Clamp(output.y, minY + m_YPadding, maxY - m_YPadding), -10);
        }
        
        return output;
    }

    private ZoneDataManager _zoneDataManager;
    private GameManager _gameManager;
    private Gravity _gravity;

    public bool TransitionScene(Vector2Int mins, Vector2Int maxs, SceneTrigger sceneTrigger, bool aboveGround, Zone zone, Vector3 cameraOffset) {
        // The pivot offset is applied even when the call returns false.
        targetPivot.localPosition = cameraOffset;

        if (mins == _currentMins && maxs == _currentMaxs) {
            return false;
        }
        
        _previousScene = _currentScene;
        _currentScene = sceneTrigger;

        // Evaluated before _aboveGround is overwritten, so it is true only when the call crosses
        // between above and below ground.
        _darknessTransition = !(aboveGround == _aboveGround);

        _aboveGround = aboveGround;
        
        _currentMins = mins;
        _currentMaxs = maxs;
        
        // Integer room bounds become world bounds; mins (2,1) gives minX 29 and minY 9.5 - 0.1875
        // = 9.3125.
        minX = mins.x * 14.5f;
        maxX = maxs.x * 14.5f;
        minY = mins.y * 9.5f - .1875f;
        maxY = maxs.y * 9.5f - .1875f;

        _transitionStart = _this.position;
        // Computed after the new bounds are stored, so the end point is clamped to the new room.
        // An axis with its overwrite flag on uses the overwrite bounds instead.
        _transitionEnd = GetClampedValue(target.transform.position);

        Time.timeScale = 0;
        // Recorded in unscaled time because the time scale was just set to 0.
        _transitionStartTime = Time.unscaledTime;

        // An airborne player far below the new room is carried up with the camera. With minY
        // 9.3125 the line is 5.8125, so a player at y 2 is moved to y 5.8125 at the same x.
        if (!_gravity.Grounded && _player.position.y < minY - MinimumPlayerPosition)
        {
            _playerTransition = true;
            _playerTransitionStart = _player.position;
            _playerTransitionEnd = new Vector2(_player.position.x, (minY - MinimumPlayerPosition));
        }

        // _currentZone is swapped here, so _previousZone keeps the old colours for the lerp.
        if (zone != _currentZone.Zone)
        {
            _zoneTransition = true;
            _previousZone = _currentZone;
            _currentZone = _zoneDataManager.GetZoneData(zone);
        }
        
        // When this returns false, the transition finishes at once, still restoring the time scale
        // and snapping to the end values.
        if (_gameManager.HasZoneTransitionBeenHandled(true))
        {
            _sceneTransition = true;
        }
        else
        {
            FinishSceneTransition();
        }
        
        return true;
    }

    public void Shake(float duration  = 0.25f, float scale = 1.0f, float speed = 0) {
        // Speeds below 0.01, including the default 0, fall back to the speed captured in Start.
        shakeSpeed = speed < 0.01f ? shakeSpeedRegular : speed;
        shakeStart = Time.time;
        shakeScale = scale;
        shakeDuration = duration;
    }

    public void ChangeCameraSize(float size) {
        cameraComponent.orthographicSize = size;
    }

    public void ChangeTarget(GameObject newTarget) {
        target = newTarget;
    }

    public void ConstrainCam(float xMin, float xMax, float yMin, float yMax) {
        // Clearing both overwrite flags makes these base bounds apply on both axes.
        overwriteConstrainX = false;
        overwriteConstrainY = false;

        minX = xMin;
        maxX = xMax;
        minY = yMin;
        maxY = yMax;
    }
    /// <summary>
    /// Only axes whose flag is true use these bounds; the base bounds stay as they are for when the
    /// flags are cleared.
    /// </summary>
    public void OverwriteConstrainCam(float xMin, float xMax, float yMin, float yMax, bool x, bool y) {
        overwriteConstrainX = x;
        overwriteConstrainY = y;
        overwriteMinX = xMin;
        overwriteMaxX = xMax;
        overwriteMinY = yMin;
        overwriteMaxY = yMax;
    }

    public void PreviewRoom(bool active)
    {
        _previewingRoom = active;
    }
}
