/*
 * Builds two scenes in code, starts in Intro and runs the game frame by frame from standard input,
 * printing one status line per input line. Main registers BuildIntro and BuildMain with Host,
 * feeds each line's frame count and held inputs to Host.Frame, then has Describe read the
 * resulting state. The builders share Make, Add, Prefab, Label and Texts. Make leaves root objects
 * inactive and Add fills serialized fields through Host.Set, so each root is switched on only
 * after it is wired and its components wake up with their fields already in place.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: builds the scenes as Unity's scene files would, loads Intro, then runs
/// frames from standard input (an optional frame count, then what is held, an underscore standing for
/// a space) and prints one line after each input line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Layer indices; masks are built from them by shifting. Ground gives 1 &lt;&lt; 6 = 64, the
    /// only layer the player's ground check sees.
    /// </summary>
    private const int Ground = 6, Obstacle = 7, Enemy = 8;

    public static void Main()
    {
        Host.Scene("Intro", BuildIntro);
        Host.Scene("Main", BuildMain);
        // Both preferences are stored before Intro loads, so they are already set whenever a scene
        // reads them.
        PlayerPrefs.SetInt(GameManager.PREF_SPEEDRUN_TIMER, 1);
        PlayerPrefs.SetInt(GameManager.PREF_QUICK_RESET, 1);
        SceneManager.LoadScene("Intro");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Words are split on spaces, then each underscore becomes a space, so one held name
            // can contain a space: "a_b" becomes "a b".
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(w => w.Replace('_', ' ')).ToArray();
            // Only a leading integer counts as a frame count: "30 Fire" runs 30 frames holding
            // Fire, while "Fire" alone runs one. A count of 0 or below runs no frame but still
            // prints a line.
            var counted = words.Length > 0 && int.TryParse(words[0], out _);
            var frames = counted ? int.Parse(words[0]) : 1;
            var held = words.Skip(counted ? 1 : 0).ToArray();
            for (var i = 0; i < frames; i++)
            {
                // Each frame advances a fixed 1/60 s, so 60 frames move the clock one second.
                Host.Frame(1 / 60f, held);
            }
            Console.WriteLine(Describe());
        }
    }

    /// <summary>
    /// Builds the status line from the scene as it stands: time to two decimals and the scene name,
    /// then player, camera, shots and texts, each added only when present.
    /// </summary>
    private static string Describe()
    {
        var text = $"{Time.time:F2}s {SceneManager.GetActiveScene().name}";
        // Unity's object truth test turns false once the player is destroyed, so the player part
        // then drops out.
        if (Gravity.instance)
        {
            text += $" | player {(Vector2)Gravity.instance.transform.position} hp {Gravity.instance.GetComponent<Health>().CurrentHealth}";
        }
        if (Camera.main)
        {
            text += $" | camera {(Vector2)Camera.main.transform.position}";
        }
        var shots = UnityEngine.Object.FindObjectsOfType<Projectile>().Select(p => ((Vector2)p.transform.position).ToString()).ToArray();
        if (shots.Length > 0)
        {
            text += " | shots " + string.Join(" ", shots);
        }
        // Only active Text objects are found and blank ones are skipped, so hidden labels stay
        // out; newlines are escaped to keep the output on one line.
        var texts = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text != "").Select(t => $"\"{t.text.Replace("\n", "\\n")}\"").ToArray();
        return texts.Length > 0 ? text + " | " + string.Join(" ", texts) : text;
    }

    /// <summary>
    /// Intro is one dialogue object whose manager gets its typing interval, sound and three lines
    /// before the object is switched on.
    /// </summary>
    private static void BuildIntro()
    {
        var dialogue = Make("Dialogue", Vector3.zero);
        dialogue.AddComponent<AudioSource>();
        var manager = Add<DialogueManager>(dialogue,
            ("m_TypingInterval", 0.05f),
            ("_sfx", new AudioClip { name = "type" }),
            ("_dialogueLines", new[] { "Deep below,", "the lights went out.", "Find them." }));
        manager.dialogueObject = dialogue;
        manager.dialogueText = Make("Text", Vector3.zero, dialogue.transform).AddComponent<Text>();
        // Activated last, so the DialogueManager wakes with its text and lines already set.
        dialogue.SetActive(true);
    }

    private static void BuildMain()
    {
        // This root is never activated, so templates beneath it stay inert in the hierarchy, while
        // Prefab marks each template active itself so its clones start active.
        var prefabs = Make("Prefabs", Vector3.zero);
        var shot = Prefab("Shot", prefabs);
        Add<Projectile>(shot, ("_speed", 8f));
        Add<DelayCollider>(shot, ("_delay", 0.1f), ("_radius", 0.25f));
        var chargedShot = Prefab("ChargedShot", prefabs);
        Add<Projectile>(chargedShot, ("_speed", 12f));
        var enemyShot = Prefab("EnemyShot", prefabs);
        // Enemy shots sit on layer 8, which DeathCheck's _enemies mask (1 << 8) covers.
        enemyShot.layer = Enemy;
        Add<Projectile>(enemyShot, ("_speed", 8f));
        Add<DelayCollider>(enemyShot, ("_delay", 0.1f), ("_radius", 0.25f));

        // With height 1 the player's feet start at y 2.5, above the floor top at y 0, so it falls
        // and settles with its centre at 0.5.
        var player = Make("Player", new Vector3(5, 3));
        var screenMaterial = new Material();
        screenMaterial.SetFloat("_threshold", 1);
        // Managers are built before the player's components exist, so their links to the player
        // are filled in further down.
        var manager = BuildManagers(player.transform, screenMaterial);
        Add<Gravity>(player, ("_gravity", 30f), ("_groundLayers", (LayerMask)(1 << Ground)), ("_size", new Vector2(0.75f, 1)), ("_knockBackSpeed", 6f), ("_knockBackTime", 0.2f));
        Add<Movement>(player, ("_speed", 5f));
        Add<RegularJump>(player, ("_jumpSpeed", 10f));
        // One unit above the player, holding the health and fuel sprites and the hurt particles.
        var bars = Make("Bars", new Vector3(0, 1), player.transform);
        Add<Health>(player, ("_baseHealth", 3), ("_iFrameTime", 1f), ("_maxFuel", 1), ("_hurtParticles", new[] { bars.AddComponent<ParticleSystem>() }),
            ("_healthBar", Make("HealthBar", Vector3.zero, bars.transform).AddComponent<SpriteRenderer>()),
            ("_fuelBar", Make("FuelBar", Vector3.zero, bars.transform).AddComponent<SpriteRenderer>()),
            ("_healthBG", Make("HealthBG", Vector3.zero, bars.transform).AddComponent<SpriteRenderer>()),
            ("_fuelBG", Make("FuelBG", Vector3.zero, bars.transform).AddComponent<SpriteRenderer>()));
        Add<DeathCheck>(player, ("m_Obstacles", (LayerMask)(1 << Obstacle)), ("_enemies", (LayerMask)(1 << Enemy)), ("m_Bounds", new Vector2(0.75f, 1)), ("_deathFloor", -20f),
            ("_regularCorpse", Prefab("Corpse", prefabs)), ("_fullDeathCorpse", Prefab("FullDeathCorpse", prefabs)), ("_electrifiedCorpse", Prefab("ElectrifiedCorpse", prefabs)));
        var origin = Make("Origin", new Vector3(5.5f, 3), player.transform);
        // A -90° turn about z, which points the origin's local up along +x; the enemy origin's
        // +90° turn points it along -x.
        origin.transform.rotation = new Quaternion(0, 0, -0.7071068f, 0.7071068f);
        Add<IntervalFire>(player, ("_player", true), ("_projectile", shot), ("_chargedProjectile", chargedShot), ("_origin", origin.transform), ("_fireInterval", 0.25f),
            ("_chargeTime", 1f), ("_regularColor", new Gradient()), ("_chargeColor", new Gradient()), ("_menuManager", manager.GetComponent<MenuManager>()));
        player.AddComponent<BoxCollider2D>().size = new Vector2(0.75f, 1);
        player.AddComponent<TrailRenderer>();
        player.AddComponent<Animator>();
        // Set here rather than in BuildManagers because these player components did not exist when
        // the GameManager was made.
        Host.Set(manager.GetComponent<GameManager>(), "PlayerIntervalFire", player.GetComponent<IntervalFire>());
        Host.Set(manager.GetComponent<GameManager>(), "_health", player.GetComponent<Health>());
        Host.Set(manager.GetComponent<GameManager>(), "_deathCheck", player.GetComponent<DeathCheck>());
        Host.Set(manager.GetComponent<GameManager>(), "_jump", player.GetComponent<RegularJump>());

        var target = Make("CameraTarget", player.transform.position);
        // Starts at the player's position and follows the player's Gravity body.
        Add<CameraTarget>(target, ("m_Grav", player.GetComponent<Gravity>()), ("m_MoveSpeed", 5f), ("m_HRatio", 0.3f), ("m_VRatio", 0.1f));
        var pivot = Make("Pivot", player.transform.position, target.transform);
        var rig = Make("CameraRig", new Vector3(7.25f, 4.5625f));
        // The camera sits 10 units back on z, under the rig that CameraFollow moves.
        var camera = Make("Camera", new Vector3(7.25f, 4.5625f, -10), rig.transform);
        var follow = Add<CameraFollow>(rig, ("_player", player.transform), ("_material", screenMaterial),
            ("m_XPadding", 7.25f), ("m_YPadding", 4.75f));
        follow.target = pivot;
        follow.targetPivot = pivot.transform;
        follow.horizontalBound = 1;
        follow.verticleBound = 1;
        follow.cameraSpeed = 0.1f;
        follow.shakeSpeed = 20;
        follow.shakeDampening = 1;
        follow.cam = camera;
        follow.cameraComponent = camera.AddComponent<Camera>();

        // The floor spans x 0 to 43.5 and y -1 to 0, under both rooms.
        var floor = Make("Floor", new Vector3(21.75f, -0.5f));
        floor.layer = Ground;
        floor.AddComponent<BoxCollider2D>().size = new Vector2(43.5f, 1);

        // Room contents are templates that SceneTrigger clones on each entry, so spikes, enemy,
        // door and panel come back fresh every time the room is entered.
        var room1 = Prefab("Room1Contents", prefabs);
        // Spikes cover x 1 to 2 and y 0 to 0.5, resting on the floor.
        var spikes = Make("Spikes", new Vector3(1.5f, 0.25f), room1.transform);
        spikes.layer = Obstacle;
        spikes.AddComponent<BoxCollider2D>().size = new Vector2(1, 0.5f);
        var room2 = Prefab("Room2Contents", prefabs);
        var enemy = Make("Enemy", new Vector3(34, 0.5f), room2.transform);
        enemy.layer = Enemy;
        enemy.AddComponent<BoxCollider2D>();
        // With the player grounded at y 0.5, level with the enemy at x 34, a range of 8 lets it
        // fire while the player's x is between 26 and 42.
        Add<EnemyAI>(enemy, ("_range", 8f), ("_pauseTime", 1f));
        var enemyOrigin = Make("Origin", new Vector3(33.5f, 0.5f), enemy.transform);
        enemyOrigin.transform.rotation = new Quaternion(0, 0, 0.7071068f, 0.7071068f);
        Add<IntervalFire>(enemy, ("_projectile", enemyShot), ("_origin", enemyOrigin.transform), ("_fireInterval", 1f));
        var door = Make("Door", new Vector3(42, 1), room2.transform);
        // The blocker is a LOCKED text, so Describe shows it while the door is shut.
        Add<LockedDoor>(door, ("_blocker", Label("Bars", door, "LOCKED")), ("_openTime", 0.5f));
        var panel = Make("DoorPanel", new Vector3(24, 1), room2.transform);
        // A default 1 by 1 trigger around x 24.
        panel.AddComponent<BoxCollider2D>().isTrigger = true;
        Add<DoorPanel>(panel, ("_door", door.GetComponent<LockedDoor>()), ("_indicator", Label("Indicator", panel, "UP: OPEN")));
        Host.Set(manager.GetComponent<GameManager>(), "_registeredLevelPieces", new[] { room1, room2 });
        // The checkpoint level is named by the room 1 template, Room1Contents, not by its trigger.
        Host.Set(manager.GetComponent<GameManager>(), "_checkPointLevel", room1.name);
        Host.Set(manager.GetComponent<GameManager>(), "_checkPointPosition", new Vector3(5, 3));
        // Room1 spans x 0 to 14 and Room2 x 15 to 43.5, both y 0 to 9.5; the unit between them
        // lies in neither trigger.
        Room("Room1", new Vector3(7, 4.75f), new Vector2(14, 9.5f), new Vector2Int(0, 0), new Vector2Int(1, 1), true, Zone.Starting, room1);
        Room("Room2", new Vector3(29.25f, 4.75f), new Vector2(28.5f, 9.5f), new Vector2Int(1, 0), new Vector2Int(3, 1), false, Zone.Caves, room2);

        // Roots wake in this order, the managers first. Map, marker, timer, backgrounds, menu item
        // and load screen are left off here.
        foreach (var root in new[] { manager, player, target, rig, floor })
        {
            root.SetActive(true);
        }
    }

    private static GameObject BuildManagers(Transform player, Material screenMaterial)
    {
        var manager = Make("GameManager", Vector3.zero);
        // A separate AudioSource from the one SFXManager plays through.
        manager.AddComponent<AudioSource>();
        Add<SFXManager>(manager, ("_audioSource", manager.AddComponent<AudioSource>()),
            ("_clips", Enum.GetNames(typeof(SFXType)).Select(n => new AudioClip { name = n }).ToArray()));
        Add<HitstopManager>(manager, ("_playerHitstopScale", 0.2f), ("_playerHitstopDuration", 0.2f), ("_enemyHitstopScale", 0.5f), ("_enemyHitstopDuration", 0.1f));
        Add<ShaderManager>(manager, ("_material", screenMaterial));
        Add<ZoneDataManager>(manager, ("_zones", new System.Collections.Generic.List<ZoneData>
        {
            new ZoneData { Zone = Zone.Starting, Color1 = new Color(1, 1, 1), Color2 = new Color(0.7f, 0.7f, 0.7f), Color3 = new Color(0.4f, 0.4f, 0.4f), Color4 = new Color(0, 0, 0) },
            new ZoneData { Zone = Zone.Caves, Color1 = new Color(0.8f, 0.9f, 1), Color2 = new Color(0.4f, 0.5f, 0.7f), Color3 = new Color(0.2f, 0.2f, 0.4f), Color4 = new Color(0, 0, 0.1f) }
        }));
        manager.AddComponent<AchievementManager>();
        Add<Settings>(manager, ("_currentControlType", ControlType.KEYBOARD));
        var board = Make("Leaderboard", Vector3.zero);
        Add<LeaderboardUI>(manager, ("_title", Make("Title", Vector3.zero, board.transform).AddComponent<Text>()), ("_creditsObject", Make("Credits", Vector3.zero, board.transform)),
            ("_rankingTexts", Texts("Rank", board)), ("_scoreTexts", Texts("Time", board)), ("_nameTexts", Texts("Name", board)));
        // The board is switched on, but its title and nine texts start empty, so Describe prints
        // none of them.
        board.SetActive(true);
        manager.AddComponent<LeaderboardManager>();
        var menuItem = Make("Resume", Vector3.zero);
        Add<MenuItem>(menuItem, ("_highlight", Make("Highlight", Vector3.zero, menuItem.transform)));
        Add<MenuManager>(manager, ("_items", new[] { menuItem.GetComponent<MenuItem>() }));

        var map = Make("Map", Vector3.zero);
        // Map labels start off so they stay out of Describe until shown.
        Label("Room1", map, "[Room1]").SetActive(false);
        Label("Room2", map, "[Room2]", new Vector3(1, 0)).SetActive(false);
        var marker = Make("MapMarker", Vector3.zero);
        marker.AddComponent<Text>().text = "@";
        var timer = Make("SpeedrunTimer", Vector3.zero);
        var backgrounds = new[] { new BackgroundData { Object = Make("Sky", Vector3.zero), BackgroundType = Background.None }, new BackgroundData { Object = Make("CaveWall", Vector3.zero), BackgroundType = Background.Cave } };
        Add<GameManager>(manager, ("_startingPos", new Vector3(5, 3)), ("_player", player), ("_backgrounds", backgrounds), ("_map", map), ("_mapMarker", marker),
            ("_mapDeathMarker", Make("MapDeathMarker", Vector3.zero)), ("m_LoadScreenAnim", Make("LoadScreen", Vector3.zero).AddComponent<Animator>()),
            ("_speedrunText", timer.AddComponent<Text>()), ("_speedrunTimer", timer), ("m_CurrentLevelData", new LevelData(false, false, false, 60)));
        var gameManager = manager.GetComponent<GameManager>();
        // These managers are wired through public setters once GameManager exists, since they live
        // on the same object.
        gameManager.SFXManager = manager.GetComponent<SFXManager>();
        gameManager.HitstopManager = manager.GetComponent<HitstopManager>();
        gameManager.ShaderManager = manager.GetComponent<ShaderManager>();
        gameManager.ZoneDataManager = manager.GetComponent<ZoneDataManager>();
        gameManager.LeaderboardUi = manager.GetComponent<LeaderboardUI>();
        gameManager.AchievementManager = manager.GetComponent<AchievementManager>();
        return manager;
    }

    /// <summary>
    /// Builds one room trigger sized to the room; _cameraOffset and _elevation are not given, so
    /// they stay zero.
    /// </summary>
    private static void Room(string name, Vector3 center, Vector2 size, Vector2Int mins, Vector2Int maxs, bool aboveGround, Zone zone, GameObject contents)
    {
        var room = Make(name, center);
        room.AddComponent<BoxCollider2D>().size = size;
        room.GetComponent<BoxCollider2D>().isTrigger = true;
        Add<SceneTrigger>(room, ("_mins", mins), ("_maxs", maxs), ("_aboveGround", aboveGround), ("_zone", zone), ("_contents", contents),
            ("_music", new AudioClip { name = name + "Music" }));
        // Rooms switch on at once, before the scene's roots.
        room.SetActive(true);
    }

    /// <summary>
    /// Placed at the parent's position plus offset; the Room2 map label sits one unit right of the
    /// map.
    /// </summary>
    private static GameObject Label(string name, GameObject parent, string text, Vector3 offset = default)
    {
        var label = Make(name, parent.transform.position + offset, parent.transform);
        label.AddComponent<Text>().text = text;
        return label;
    }

    private static Text[] Texts(string name, GameObject parent) =>
        Enumerable.Range(1, 3).Select(i => Make(name + i, Vector3.zero, parent.transform).AddComponent<Text>()).ToArray();

    /// <summary>
    /// Makes a template under the never-active Prefabs root, active itself so that Instantiate
    /// copies start active.
    /// </summary>
    private static GameObject Prefab(string name, GameObject prefabs)
    {
        var prefab = Make(name, Vector3.zero, prefabs.transform);
        prefab.SetActive(true);
        return prefab;
    }

    /// <summary>
    /// Root objects stay inactive so their components' Awake waits until the builder switches them
    /// on.
    /// </summary>
    private static GameObject Make(string name, Vector3 position, Transform parent = null)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        gameObject.transform.position = position;
        // Position is set before the parent, and assigning a parent keeps the world position, so
        // all given coordinates are world ones.
        gameObject.transform.parent = parent;
        // Children switch on at once but stay inactive in the hierarchy until their root is.
        if (parent)
        {
            gameObject.SetActive(true);
        }
        return gameObject;
    }

    /// <summary>
    /// Adds the component, usually while its object is inactive, then passes each name and value
    /// pair to Host.Set before anything wakes.
    /// </summary>
    private static T Add<T>(GameObject gameObject, params (string field, object value)[] fields) where T : Component, new()
    {
        var component = gameObject.AddComponent<T>();
        foreach (var (field, value) in fields)
        {
            Host.Set(component, field, value);
        }
        return component;
    }
}
