/*
 * Tracks game progress and runs the shared game flow: collected trinkets, unlocked abilities,
 * portals, visited rooms and zones, killed bosses, deaths, the map, the speedrun timer and the
 * practice-mode hotkeys. Awake builds empty CheckableLists, and Load then replaces them from the
 * binary save file for the slot stored in PlayerPrefs. Save writes every slot back as one
 * SaveDatas wrapper. A room change uses fields that QueueNewRoom fills: LoadNewRoom and
 * NewRoomLoaded read the target room and position it stored, and EndOfRoomTransition clears the
 * transitioning flag. Elapsed time is _previousTime, carried over from the save, plus the
 * milliseconds since _timeLevelStarted.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Keeps only the x and y of a position, so any z value is dropped.
/// </summary>
[System.Serializable]
public struct SerialPosition
{
	public float posX;
	public float posY;

	public SerialPosition(Vector3 pos)
	{
		posX = pos.x;
		posY = pos.y;
	}
}

/// <summary>
/// Holds one level's record; EndLevel combines the flags with OR, so a flag that has been set stays
/// set.
/// </summary>
[System.Serializable]
public struct LevelData
{
	public bool LevelCompleted;
	public bool GemCollected;
	public bool TimeTrialPassed;
	public float BestTime;

	public LevelData(bool complete, bool gem, bool timetrial, float besttime)
	{
		LevelCompleted = complete;
		GemCollected = gem;
		TimeTrialPassed = timetrial;
		BestTime = besttime;
	}
}

[System.Serializable]
public struct Data
{
	public Dictionary<int, LevelData> SaveLevelData;

	public Data(Dictionary<int, LevelData> saveLevelData)
	{
		SaveLevelData = saveLevelData;
	}
}

public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Assigned by the first GameManager to run Awake.
	/// </summary>
	public static GameManager instance;
	/// <summary>
	/// Filled in Start from _registeredLevelPieces and keyed by object name, so two pieces with the
	/// same name make Dictionary.Add throw. ResetToCheckpoint looks up _checkPointLevel here.
	/// </summary>
	private Dictionary<string, GameObject> _levelDict = new Dictionary<string, GameObject>();
	[SerializeField]
	private GameObject[] _registeredLevelPieces;
	[SerializeField]
	private Vector3 _startingPos;
	/// <summary>
	/// Holds the inspector start position, captured in Awake before Load can overwrite
	/// _startingPos. SetMapRoom resets the checkpoint to this value on every room entry.
	/// </summary>
	private Vector3 _defaultStartingPos;
	[SerializeField]
	private Transform _player;
	[SerializeField]
	private List<TrinketType> devUnlockTrinkets;
	[SerializeField]
	private List<Ability> devUnlockAbility;
	[SerializeField]
	private List<PortalLocation> devPortalActivations;
	private List<TrinketType> _trinketsCollected = new List<TrinketType>();
	private List<Ability> _abilitiesUnlocked = new List<Ability>();
	private List<PortalLocation> _activatedPortals = new List<PortalLocation>();
	private List<string> _roomsVisited = new List<string>();
	public bool m_Dead;
	/// <summary>
	/// Set by Die(true) and cleared once health has been restored, in DelayedReset or
	/// NewRoomLoaded.
	/// </summary>
	public bool _fullDead;
	private bool _inDeathPause;
	private float m_TimeDied;
	private Vector3 m_ResetPosition;
	public GameObject m_CurrentLevel;
	private GameObject m_NextLevel;
	private Vector2 m_NextLevelPosition;
	private GameObject m_LevelToDelete;
	public bool m_LevelTransitioning;
	private bool _longTransition;
	private bool _transitionToCheckpoint;
	private bool _jumpAfterTransitioning;
	[SerializeField]
	private BackgroundData[] _backgrounds;
	[SerializeField]
	private GameObject _map;
	[SerializeField]
	private GameObject _mapMarker;
	[SerializeField]
	private GameObject _mapDeathMarker;
	private bool _mapActive;
	private string _currentRoomName;
	private int _currentSceneElevation;
	[SerializeField]
	private SpriteRenderer _currentRoomSprite;
	[SerializeField]
	private Color _colorToResetMapTo;
	[SerializeField]
	private Animator m_LoadScreenAnim;
	[SerializeField]
	private LevelData m_CurrentLevelData;
	/// <summary>
	/// Set by QueueNewRoom and consumed by HasZoneTransitionBeenHandled.
	/// </summary>
	[SerializeField]
	private bool _unhandledZoneTransition;
	public SFXManager SFXManager;
	public HitstopManager HitstopManager;
	public ShaderManager ShaderManager;
	public ZoneDataManager ZoneDataManager;
	public LeaderboardUI LeaderboardUi;
	public AchievementManager AchievementManager;
	public IntervalFire PlayerIntervalFire;
	private Dictionary<int, LevelData> LevelDataDictionary = new Dictionary<int, LevelData>();
	/// <summary>
	/// Holds every slot's SaveData keyed by slot index. Save rewrites the whole map, not just the
	/// current slot.
	/// </summary>
	private Dictionary<int, SaveData> _saveDatas = new Dictionary<int, SaveData>();
	[SerializeField] private Health _health;
	[SerializeField] private DeathCheck _deathCheck;
	[SerializeField] private RegularJump _jump;
	[SerializeField] private Text _speedrunText;
	private bool _endReached;
	private SceneTrigger _sceneTrigger;
	public Vector3 ResetPosition
	{
		set
		{
			m_ResetPosition = value;
		}
	}

	public bool LevelTransitioning
	{
		get
		{
			return m_LevelTransitioning;
		}
	}

	[field: SerializeField]
	public bool FreezeEverything
	{
		get;
		set;
	}

	public int Money
	{
		get;
		set;
	}

	/// <summary>
	/// Added to _trinketTotal to give the denominator of CompletionPercentage.
	/// </summary>
	private int _bossTotal = 4;
	private int _trinketTotal;

	//Save Data
	public CheckableList<string> KilledEnemies;
	public CheckableList<string> UnlockedDoors;
	public CheckableList<string> CollectedTrinkets;
	public CheckableList<string> VisitedRooms;
	public CheckableList<string> VisitedZones;
	private bool _hasKilled;
	private bool _hasDied;
	private bool _hasTakenDamage;

	/// <summary>
	/// All three hold wall-clock milliseconds from U.TimeInMilliseconds. _previousTime is the time
	/// restored from the save.
	/// </summary>
	private long _currentTime;
	private long _previousTime;
	private long _timeLevelStarted;

	public const string PREF_SAVE_SLOT = "save_slot";
	public const string PREF_SPEEDRUN_TIMER = "speedrun_time";
	public const string PREF_QUICK_RESET = "quick_reset";
	public const string PREF_TIMESCALE = "timescale";

	private int _bonusDamage;
	public int BonusDamage
	{
		get { return _bonusDamage; }
	}

	[SerializeField] private string _checkPointLevel;
	[SerializeField] private Vector3 _checkPointPosition;

	private AudioSource _audioSource;
	[field: SerializeField]
	public float ShakeScale { get; }

	//Defaults
	[SerializeField] private GameObject _speedrunTimer;
	private int _quickReset;
	private bool _practiceMode;
	private int _practiceHealth;
	private Vector3 _practiceReset = new Vector3(116.75f, 62.625f);
	public bool PracticeMode
	{
		get { return _practiceMode; }
	}

	/// <summary>
	/// The time scale stays at 0 from here until Start sets it back to 1, so nothing advances
	/// during the load.
	/// </summary>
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
		_audioSource = GetComponent<AudioSource>();
		
		KilledEnemies = new CheckableList<string>(this);
		UnlockedDoors = new CheckableList<string>(this);
		CollectedTrinkets = new CheckableList<string>(this);
		VisitedRooms = new CheckableList<string>(this);
		VisitedZones = new CheckableList<string>(this);

		_previousTime = 0;
		_timeLevelStarted = U.TimeInMilliseconds();

		// Must run before Load, because Load may replace _startingPos with a saved checkpoint.
		_defaultStartingPos = _startingPos;

		Load();
	
		Time.timeScale = 0;
	}

	private void Start()
	{
		Time.timeScale = 1;

		// Dev unlocks run after Load, so they add to the loaded progress. CollectTrinket plays its
		// sound once for each entry.
		foreach (TrinketType trinket in devUnlockTrinkets)
		{
			CollectTrinket(trinket);
		}

		foreach (Ability ability in devUnlockAbility)
		{
			UnlockAbility(ability);
		}

		foreach (PortalLocation portalLocation in devPortalActivations)
		{
			ActivatePortal(portalLocation);
		}

		//For each registered room, add it to a dict so other scripts can access them easily
		foreach (GameObject level in _registeredLevelPieces)
		{
			_levelDict.Add(level.name, level);
		}
		
		// Reading with a default and writing it straight back makes sure the key exists for later
		// GetInt calls.
		int index = PlayerPrefs.GetInt(PREF_SAVE_SLOT, 0);
		PlayerPrefs.SetInt(PREF_SAVE_SLOT, index);
		
		int displaySpeedrunTimer = PlayerPrefs.GetInt(PREF_SPEEDRUN_TIMER, 0);
		PlayerPrefs.SetInt(PREF_SPEEDRUN_TIMER, displaySpeedrunTimer);
		_speedrunTimer.SetActive(displaySpeedrunTimer == 1);
		
		_quickReset = PlayerPrefs.GetInt(PREF_QUICK_RESET, 0);
		PlayerPrefs.SetInt(PREF_QUICK_RESET, _quickReset);

		// The stored time scale goes back to 1 on every start, matching Time.timeScale above.
		PlayerPrefs.SetFloat(PREF_TIMESCALE, 1);
		
		if (SteamManager.Initialized)
		{
			string name = SteamFriends.GetPersonaName();
			print(name);
		}
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.KeypadPlus))
		{
			Screen.SetResolution(1440, 960, FullScreenMode.FullScreenWindow);
			PlayerPrefs.SetInt("res_x", 1);
			PlayerPrefs.SetInt("res_y", 1);
		}
		//Map
		if (U.GetButtonDown(ButtonType.MAP))
		{
			_mapActive = true;
			_map.SetActive(true);
			_mapMarker.SetActive(true);
		}
		// The map is shown only while the MAP button is held and is hidden on the first frame it
		// is released.
		if (_mapActive && !U.GetButton(ButtonType.MAP))
		{
			_mapActive = false;
			_map.SetActive(false);
			_mapMarker.SetActive(false);
		}

		//Update Timer
		UpdateCurrentTime();
		// Once EndGame sets _endReached, the text keeps its final value and is no longer
		// overwritten.
		if (!_endReached)
		{
			_speedrunText.text = U.HumanReadableSpeedrunFormat((int)_currentTime);
		}

		if (_quickReset == 1 && Input.GetButtonDown("Reload"))
		{
			// Deletes the current slot's save and reloads the scene. WipeData itself also reloads
			// when the wiped slot is the current one.
			WipeData(PlayerPrefs.GetInt(PREF_SAVE_SLOT));
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}

		if (_quickReset == 1 && Input.GetButtonDown("Respawn"))
		{
			_player.position = _startingPos;
			_deathCheck.InformOfTeleport(_startingPos);
		}

		//Practice Mode
		if (_practiceMode)
		{
			// Keys 1 to 9 give 1 to 9 and key 0 gives 10. If several are pressed in the same
			// frame, the last check wins. Holding H sets health to that value; otherwise the time
			// scale becomes value / 10, for example 5 gives 0.5 and 0 gives 1.0.
			int setHealth = 0;
			if (Input.GetKeyDown(KeyCode.Alpha1))
			{
				setHealth = 1;
			}
			if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				setHealth = 2;
			}
			if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				setHealth = 3;
			}
			if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				setHealth = 4;
			}
			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				setHealth = 5;
			}
			if (Input.GetKeyDown(KeyCode.Alpha6))
			{
				setHealth = 6;
			}
			if (Input.GetKeyDown(KeyCode.Alpha7))
			{
				setHealth = 7;
			}
			if (Input.GetKeyDown(KeyCode.Alpha8))
			{
				setHealth = 8;
			}
			if (Input.GetKeyDown(KeyCode.Alpha9))
			{
				setHealth = 9;
			}
			if (Input.GetKeyDown(KeyCode.Alpha0))
			{
				setHealth = 10;
			}
			if (setHealth > 0)
			{
				if (Input.GetKey(KeyCode.H))
				{
					_health.SetHealth(setHealth);
				}
				else
				{
					float val = setHealth / 10f;
					Time.timeScale = val;
					PlayerPrefs.SetFloat(PREF_TIMESCALE, val);
				}
			}

			// Minus stores the player's position and health as a practice restore point, and
			// Equals teleports back and restores them.
			if (Input.GetKeyDown(KeyCode.Minus))
			{
				_practiceReset = _player.position;
				_practiceHealth = _health.CurrentHealth;
			}

			if (Input.GetKeyDown(KeyCode.Equals))
			{
				_player.position = _practiceReset;
				_deathCheck.InformOfTeleport(_practiceReset);
				_health.SetHealth(_practiceHealth);
			}
		}
	}
	
	public void UpdateQuickReset(int i)
	{
		_quickReset = i;
	}

	public void ActivatePracticeMode()
	{
		_practiceMode = true;
		Save();
	}

	private void UpdateCurrentTime()
	{
		// Example: a saved 60000 ms, with 5000 ms passed since _timeLevelStarted, gives 65000.
		_currentTime = (U.TimeInMilliseconds() - _timeLevelStarted) + _previousTime;
	}

	public void IncreaseBonusDamage()
	{
		_bonusDamage++;
	}

	public void KilledBoss()
	{
		// The key holds the current room name, so each room keeps at most one boss entry.
		// CheckBoss uses the same key, and GetBossKilledCount counts entries that contain "Boss".
		KilledEnemies.AddElementWithCheck("Boss " + _currentRoomName, false);
	}

	public bool CheckBoss()
	{
		return KilledEnemies.HasElement("Boss " + _currentRoomName);
	}

	public bool TrinketCollected(TrinketType toCheck)
	{
		return _trinketsCollected.Contains(toCheck);
	}

	/// <summary>
	/// The sound plays even for a trinket already held. The method returns true only when the
	/// trinket is new.
	/// </summary>
	public bool CollectTrinket(TrinketType toAdd)
	{
		SFXManager.PlayEffect(SFXType.TrinketCollect);
		if (TrinketCollected(toAdd))
		{
			return false;
		}
		_trinketsCollected.Add(toAdd);
		return true;
	}

	public bool AbilitiesUnlocked(Ability toCheck)
	{
		return _abilitiesUnlocked.Contains(toCheck);
	}

	public bool UnlockAbility(Ability toAdd)
	{
		if (AbilitiesUnlocked(toAdd))
		{
			return false;
		}
		_abilitiesUnlocked.Add(toAdd);
		return true;
	}

	public bool PortalActivated(PortalLocation toCheck)
	{
		return _activatedPortals.Contains(toCheck);
	}

	public bool ActivatePortal(PortalLocation toAdd)
	{
		if (PortalActivated(toAdd))
		{
			return false;
		}
		_activatedPortals.Add(toAdd);
		return true;
	}

	/// <summary>
	/// Only a full death saves, records the death for achievements, moves the map death marker to
	/// the player's marker and schedules DelayedReset. A partial death only sets m_Dead and tells
	/// Gravity.
	/// </summary>
	public void Die(bool fullDeath)
	{
		m_Dead = true;
		Gravity.instance.Die();
		_fullDead = fullDeath;
		if (fullDeath)
		{
			_hasDied = true;
			Save();
			_inDeathPause = true;
			m_TimeDied = Time.time;
			_mapDeathMarker.transform.position = _mapMarker.transform.position;
			StartCoroutine(DelayedReset());
		}
	}

	private IEnumerator DelayedReset()
	{
		// WaitForSeconds uses scaled time, so the practice time scale stretches or shortens this
		// delay.
		yield return new WaitForSeconds(2f);
		_player.position = _startingPos;
		_deathCheck.InformOfTeleport(_startingPos);
		if (_fullDead)
		{
			_health.ResetHealth();
			_fullDead = false;
		}
		Gravity.instance.Reset();
		if (_sceneTrigger)
		{
			_sceneTrigger.ResetScene();
		}
		m_Dead = false;
	}

	public void SetDead(bool dead)
	{
		m_Dead = dead;
		if (!dead && _sceneTrigger)
		{
			_sceneTrigger.ResetScene();
		}
	}

	private void RestartLevel()
	{
		QueueNewRoom(m_NextLevel, m_NextLevelPosition, false);
		m_Dead = false;
	}

	/// <summary>
	/// Only the first caller that handles the transition gets false and clears the flag. A caller
	/// passing false gets false without clearing it, so a later handler still sees the transition.
	/// </summary>
	public bool HasZoneTransitionBeenHandled(bool callerIsHandling = true)
	{
		if (_unhandledZoneTransition)
		{
			_unhandledZoneTransition = !callerIsHandling;
			return false;
		}
		return true;
	}

	public void QueueNewRoom(GameObject newRoom, Vector2 pos, bool longTransition = false, bool checkpointTransition = false, bool jumpAfterTransition = false)
	{
		m_LevelTransitioning = true;
		m_NextLevel = newRoom;
		m_NextLevelPosition = pos;
		_longTransition = longTransition;
		_transitionToCheckpoint = checkpointTransition;
		// The long fade is picked here, and NewRoomLoaded picks the matching fade-out from
		// _longTransition.
		m_LoadScreenAnim.SetTrigger(longTransition ?
			           "FadeInLong" :
			           "FadeIn");
		_jumpAfterTransitioning = jumpAfterTransition;
		_unhandledZoneTransition = true;
	}

	public void NewScene(string name, bool resetRestartPos, AudioClip music, int elevation, SceneTrigger sceneTrigger = null)
	{
		SetMapRoom(name);
		if (resetRestartPos)
		{
			Gravity.instance.CanSetReset();
			TransitionDirection transition = TransitionDirection.Sideways;
			// Compares against the previous room's elevation, which is only updated at the end.
			// For example, going from 2 to 1 gives Down, and equal values stay Sideways.
			if (elevation < _currentSceneElevation)
			{
				transition = TransitionDirection.Down;
			}
			else if (elevation > _currentSceneElevation)
			{
				transition = TransitionDirection.Up;
			}
			_deathCheck.UpdateBackupResetPos(_player.position, transition);

			Save();
		}

		// Music restarts only when a different clip is passed, so rooms that share a track play it
		// on without a break.
		if (music != null && _audioSource.clip != music)
		{
			_audioSource.clip = music;
			_audioSource.Play();
		}

		if (sceneTrigger != null)
		{
			_sceneTrigger = sceneTrigger;
		}

		_currentSceneElevation = elevation;
	}

	public void ResetResetPosition(Vector2 pos)
	{
		m_NextLevelPosition = pos;
	}

	public void SetMapRoom(string roomName, bool skipReposition = false)
	{
		// Entering any room drops a saved checkpoint back to the default start position.
		SetCheckpoint(_defaultStartingPos);
		
		// Rooms missing from the map are still recorded in _roomsVisited, but they are not added
		// to VisitedRooms and are not saved.
		if (!_roomsVisited.Contains(roomName))
		{
			_roomsVisited.Add(roomName);
		}
		
		Transform room = _map.transform.FindRecursive(roomName);
		_currentRoomName = roomName;
		if (room == null)
		{
			return;
		}
		room.gameObject.SetActive(true);
		VisitedRooms.AddElementWithCheck(roomName, false);
		if (skipReposition)
		{
			return;
		}
		Vector3 position = room ? room.transform.localPosition : Vector3.zero;
		// Moves the map by the room's negated local position so that the room sits at the map's
		// origin. Load skips this step when it replays rooms.
		_map.transform.localPosition = new Vector3(-position.x, -position.y, 0f);
	}

	public void LoadNewRoom()
	{
		// The old room is kept until after the new one is instantiated and the player is moved,
		// and only then destroyed.
		m_LevelToDelete = m_CurrentLevel;
		Instantiate(m_NextLevel);
		_player.position = m_NextLevelPosition;
		_deathCheck.InformOfTeleport(m_NextLevelPosition);
		Destroy(m_LevelToDelete);
	}

	public void NewRoomLoaded(GameObject newRoom, Background background = Background.None)
	{
		m_CurrentLevel = newRoom;
		// A zero position means the player stays where they are.
		if (m_NextLevelPosition != Vector2.zero)
		{
			_player.position = m_NextLevelPosition;
		}
		if (_fullDead)
		{
			_health.ResetHealth();
			_fullDead = false;
		}
		Gravity.instance.Reset();

		if (_jumpAfterTransitioning)
		{
			_jump.StartTransitionJump();
		}
		_jumpAfterTransitioning = false;

		m_Dead = false;
		foreach (BackgroundData data in _backgrounds)
		{
			// Only the background whose type matches stays active; the others are turned off.
			data.Object.SetActive(data.BackgroundType == background);
		}
		m_LoadScreenAnim.SetTrigger(_longTransition ? "FadeOutLong" : "FadeOut");
	}

	public void EndOfRoomTransition()
	{
		m_LevelTransitioning = false;
	}

	public void EndLevel(bool gem, bool timePassed, float time, int levelName)
	{
		m_CurrentLevelData.LevelCompleted = true;
		m_CurrentLevelData.GemCollected = gem || m_CurrentLevelData.GemCollected;
		m_CurrentLevelData.TimeTrialPassed = timePassed || m_CurrentLevelData.TimeTrialPassed;
		// Keeps the lowest time seen.
		if (time < m_CurrentLevelData.BestTime)
		{
			m_CurrentLevelData.BestTime = time;
		}
		LevelDataDictionary[levelName] = m_CurrentLevelData;
		Save();
		FreezeEverything = true;
	}

	public bool GemCollected()
	{
		return m_CurrentLevelData.GemCollected;
	}

	public float BestTime()
	{
		return m_CurrentLevelData.BestTime;
	}

	public void ResetPositionOnNewScene()
	{
	}

	public void OnDeath()
	{
	}

	public long GetSaveFileTime(int i)
	{
		// An empty slot reports 0 instead of throwing.
		if (!_saveDatas.ContainsKey(i))
		{
			return 0;
		}

		return _saveDatas[i].PreviousTime;
	}

	public int GetSaveFilePercentage(int i)
	{
		if (!_saveDatas.ContainsKey(i))
		{
			return 0;
		}

		return CompletionPercentage(i);
	}

	public void DoKill()
	{
		// Saves only on the first kill. The flag feeds the Pacifist check in
		// CheckEndGameAchievements, and TakeDamage follows the same pattern.
		if (_hasKilled)
		{
			return;
		}
		
		_hasKilled = true;
		Save();
	}

	public void TakeDamage()
	{
		if (_hasTakenDamage)
		{
			return;
		}
		
		_hasTakenDamage = true;
		Save();
	}

	public void Save()
	{
		var bf = new BinaryFormatter();
		// Every slot goes into one file, and the 100% check then runs on the current slot.
		FileStream file = File.Open(Application.persistentDataPath + "/savedata.dat", FileMode.OpenOrCreate);

		SaveData sd = new SaveData(KilledEnemies.data, UnlockedDoors.data, CollectedTrinkets.data, VisitedRooms.data, VisitedZones.data, _currentTime, _startingPos.x, _startingPos.y, _hasKilled, _hasDied, _hasTakenDamage, _practiceMode);
		_saveDatas[PlayerPrefs.GetInt(PREF_SAVE_SLOT)] = sd;
		
		SaveDatas wrap = new SaveDatas(_saveDatas);

		bf.Serialize(file, wrap);
		file.Close();

		//Check achievements
		if (GetSaveFilePercentage(PlayerPrefs.GetInt(PREF_SAVE_SLOT)) == 100)
		{
			AchievementManager.UnlockAchievement(Achievement.HundredPercent);
		}
	}

	public void Load()
	{
		try
		{
			var bf = new BinaryFormatter();
			using FileStream file = File.Open(Application.persistentDataPath + "/savedata.dat", FileMode.Open);
			// An empty file leaves the defaults built in Awake. A missing file throws, and the
			// catch below only logs it.
			if (file.Length == 0)
			{
				file.Close();
				return;
			}
			var save = (SaveDatas)bf.Deserialize(file);
			var data = save.Datas;
			if (data != null)
			{
				_saveDatas = data;
			}
			file.Close();

			int i = PlayerPrefs.GetInt(PREF_SAVE_SLOT);
			if (_saveDatas.ContainsKey(i))
			{
				SaveData currentData = _saveDatas[i];

				KilledEnemies = new CheckableList<string>(this, currentData.Enemies);
				UnlockedDoors = new CheckableList<string>(this, currentData.Doors);
				CollectedTrinkets = new CheckableList<string>(this, currentData.Trinkets);
				VisitedRooms = new CheckableList<string>(this, currentData.Rooms);
				VisitedZones = new CheckableList<string>(this, currentData.Zones);

				foreach (var room in VisitedRooms.data)
				{
					SetMapRoom(room, true);
				}

				_previousTime = currentData.PreviousTime;
				// Folds the time since Awake into _currentTime, then restarts counting from now.
				UpdateCurrentTime();
				_timeLevelStarted = U.TimeInMilliseconds();
			
				_hasKilled = currentData.HasKilled;
				_hasDied = currentData.HasDied;
				_hasTakenDamage = currentData.HasTakenDamage;
				_practiceMode = currentData.PracticeMode;

				// A saved checkpoint is used only when both coordinates are above zero; otherwise
				// the inspector start is kept.
				if (currentData.CheckpointPositionX > 0 && currentData.CheckpointPositionY > 0)
				{
					_startingPos = new Vector3(currentData.CheckpointPositionX, currentData.CheckpointPositionY);
					_player.position = _startingPos;
				}
			}
			else
			{
				_hasDied = false;
				_hasKilled = false;
				_hasTakenDamage = false;
			}
		}
		catch (System.Exception e)
		{
			System.Console.WriteLine(e);
		}
	}

	public void WipeData(int i)
	{
		try
		{
			var bf = new BinaryFormatter();
			// The file is rewritten without the wiped slot. If that slot is the one in use, the
			// scene reloads.
			FileStream file = File.Open(Application.persistentDataPath + "/savedata.dat", FileMode.Open);

			if (_saveDatas.ContainsKey(i))
			{
				_saveDatas.Remove(i);
			}
			
			SaveDatas wrap = new SaveDatas(_saveDatas);
			bf.Serialize(file, wrap);
			file.Close();

			if (PlayerPrefs.GetInt(PREF_SAVE_SLOT) == i)
			{
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
			}
		}
		catch (System.Exception e)
		{
			System.Console.WriteLine(e);
		}
	}

	public void SetCheckpoint(Vector3 position)
	{
		_startingPos = position;
	}

	public string SafeLevelName()
	{
		// Instantiate appends "(Clone)" to names, and this strips it so the result matches the
		// registered piece name.
		return m_CurrentLevel.name.Replace("(Clone)", "");
	}

	public void ResetToCheckpoint()
	{
		// Only sets the target. RestartLevel then queues m_NextLevel and m_NextLevelPosition.
		m_NextLevel = _levelDict[_checkPointLevel];
		m_NextLevelPosition = _checkPointPosition;
	}

	public void EndGame()
	{
		//Stop time, prep score, send
		_endReached = true;
		// Uses the same formula as UpdateCurrentTime, but computed now so the final time is exact.
		long finalTime = _previousTime + U.TimeInMilliseconds() - _timeLevelStarted;
		_speedrunText.text = U.HumanReadableSpeedrunMilliseconds((int)finalTime);
		CheckEndGameAchievements(finalTime);
		int percentage = GetSaveFilePercentage(PlayerPrefs.GetInt(PREF_SAVE_SLOT));
		LeaderboardUi.UploadScore(finalTime, percentage == 100);
	}

	public void CheckEndGameAchievements(long time)
	{
		if (!_hasKilled)
		{
			AchievementManager.UnlockAchievement(Achievement.Pacifist);
		}

		if (!_hasDied)
		{
			AchievementManager.UnlockAchievement(Achievement.NoDeaths);
		}

		if (!_hasTakenDamage)
		{
			AchievementManager.UnlockAchievement(Achievement.NoDamage);
		}
		
		if (time < (30 * 60 * 1000)) //Under 30 minutes
		{
			AchievementManager.UnlockAchievement(Achievement.Speedrun);
		}
	}

	public void IncrementTrinketTotal()
	{
		_trinketTotal++;
	}

	private int CompletionPercentage(int i)
	{
		// Example: 4 bosses and 8 trinkets make 12 checks. With 2 bosses and 4 trinkets collected,
		// 600 / 12 gives 50. Integer division truncates, so 7 of 12 gives 58.
		int totalChecks = _bossTotal + _trinketTotal;

		int collected = GetBossKilledCount(i);
		collected += _saveDatas[i].Trinkets.Count;

		return (collected * 100) / totalChecks;
	}

	private int GetBossKilledCount(int i)
	{
		return _saveDatas[i].Enemies.Count(n => n.Contains("Boss"));
	}

	public static string GetFormattedTimeString(float timer)
	{
		// Example: 125.5 gives min 125 and ms 50, then hours = floor(125 / 60) = 2 and min = 125 %
		// 60 = 5, so the result is "02:05:50".
		float min = Mathf.Floor(timer);
		float ms = Mathf.Floor((timer - min) * 100);
		float hours = Mathf.Floor(min / 60);
		min = min % 60;

		return AddZerosToTimeString(hours) +
		       ":" + AddZerosToTimeString(min) +
		       ":" + AddZerosToTimeString(ms);
	}

	public static string AddZerosToTimeString(float input)
	{
		// Values below 1 give "00" and values from 1 to 9 get one leading zero. Values of 10 or
		// more are not cut, so 100 gives "100".
		string result = "00";
		if (input >= 10)
		{
			result = input.ToString();
		}
		else if (input >= 1)
		{
			result = "0" + input.ToString();
		}
		return result;
	}
}
