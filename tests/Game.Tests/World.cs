/*
 * Builds scenes in code for the game tests and steps the engine through Host one 1/60 s frame at a
 * time with named inputs held. Reset gives a fresh Host and save folder. Build then wires the
 * managers, player, leaderboard board, map and, optionally, the camera rig, storing each in a
 * static field that the tests read. Most top-level parts are made inactive, given their fields
 * with Add, and activated once wired. Because these statics and Host are shared, the assembly
 * turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Lays out the objects a job needs, as a scene file would, on a fresh stand-in engine, and drives frames.
/// </summary>
public static class World
{
    /// <summary>
    /// These are layer numbers. Masks below use 1 &lt;&lt; layer, so Ground gives 64.
    /// </summary>
    public const int Ground = 6, Obstacle = 7, Enemy = 8;

    public static GameManager Game;
    public static GameObject Player;
    public static Health PlayerHealth;
    public static DeathCheck Death;
    public static CameraFollow Follow;
    public static Material ScreenMaterial;
    public static GameObject Map;
    public static AudioSource Sfx;
    public static SpriteRenderer[] Bars;
    public static GameObject Shot;
    public static Text Timer;
    public static Animator LoadScreen;
    public static Text Title;
    public static Text[][] Rows;

    /// <summary>A fresh engine, with the save folder pointed at a new temporary folder.</summary>
    public static void Reset()
    {
        Host.Reset();
        // Pointing XDG_DATA_HOME at a new temporary folder keeps saved data from one test out of
        // the next.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    public static void Frames(int count, params string[] held)
    {
        // Each frame advances time by 1/60 s with the given inputs held for that frame.
        for (var i = 0; i < count; i++)
        {
            Host.Frame(1 / 60f, held);
        }
    }

    public static void Until(Func<bool> done, params string[] held)
    {
        // Stops after 1000 frames, about 16.7 s of game time, and then fails the assert if the
        // condition still does not hold.
        for (var i = 0; i < 1000 && !done(); i++)
        {
            Host.Frame(1 / 60f, held);
        }
        Assert.True(done());
    }

    public static GameObject Make(string name, float x = 0, float y = 0, GameObject parent = null)
    {
        var gameObject = new GameObject(name);
        // A parentless object starts inactive so its components get their fields before they wake;
        // a child starts active and follows its parent.
        gameObject.SetActive(parent != null);
        gameObject.transform.position = new Vector3(x, y);
        // The position is set before parenting, and Unity keeps world position on reparent, so x
        // and y are world coordinates.
        gameObject.transform.parent = parent?.transform;
        return gameObject;
    }

    public static T Add<T>(GameObject gameObject, params object[] fields) where T : Component, new()
    {
        var component = gameObject.AddComponent<T>();
        // Fields come as name, value pairs; an odd count reads past the end and throws.
        for (var i = 0; i < fields.Length; i += 2)
        {
            Host.Set(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    public static GameObject Box(string name, float x, float y, float width, float height, int layer, bool trigger = false)
    {
        var box = Make(name, x, y);
        box.layer = layer;
        // The collider is centred on the object, so the box spans x ± width/2. The floor below,
        // 200 wide at y -0.5 and 1 high, has its top at y 0.
        box.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        box.GetComponent<BoxCollider2D>().isTrigger = trigger;
        box.SetActive(true);
        return box;
    }

    /// <summary>
    /// The game's managers, the player at (x, y) above a floor whose top is y = 0, and with camera
    /// the camera rig (room padding 0, so a room's bounds are the camera's).
    /// </summary>
    public static void Build(bool camera = false, float x = 2, float y = 0.5f)
    {
        var prefabs = Make("Prefabs");
        // Every prefab sits under one inactive Prefabs object, so the templates never run
        // themselves.
        GameObject Prefab(string name) => Make(name, 0, 0, prefabs);
        var manager = Make("GameManager");
        manager.AddComponent<AudioSource>();
        // The first AudioSource is the one GetComponent<AudioSource>() returns, which the room
        // tests read as the music; the second is handed to SFXManager.
        Sfx = manager.AddComponent<AudioSource>();
        Add<SFXManager>(manager, "_audioSource", Sfx, "_clips", Enum.GetNames(typeof(SFXType)).Select(n => new AudioClip { name = n }).ToArray());
        Add<HitstopManager>(manager, "_playerHitstopScale", 0.1f, "_playerHitstopDuration", 0.5f, "_enemyHitstopScale", 0.5f, "_enemyHitstopDuration", 0.2f);
        ScreenMaterial = new Material();
        Add<ShaderManager>(manager, "_material", ScreenMaterial);
        Add<ZoneDataManager>(manager, "_zones", new List<ZoneData> { new ZoneData { Zone = Zone.Starting, Color1 = new Color(1, 0, 0) }, new ZoneData { Zone = Zone.Caves, Color1 = new Color(0, 0, 1) } });
        manager.AddComponent<AchievementManager>();
        Add<Settings>(manager);
        var board = Make("Board", 0, 0, manager);
        // This makes three columns of two Texts each: Rows[0] feeds rankings, Rows[1] scores and
        // Rows[2] names, and Rows[c][r] is row r of column c.
        Rows = Enumerable.Range(0, 3).Select(column => new[] { Make("Row1", 0, 0, board).AddComponent<Text>(), Make("Row2", 0, 0, board).AddComponent<Text>() }).ToArray();
        Title = board.AddComponent<Text>();
        Add<LeaderboardUI>(manager, "_title", Title, "_creditsObject", Make("Credits", 0, 0, board), "_rankingTexts", Rows[0], "_scoreTexts", Rows[1], "_nameTexts", Rows[2]);
        manager.AddComponent<LeaderboardManager>();
        Add<MenuManager>(manager);
        Map = Make("Map");
        // Map children start active under their parent and are then switched off, so each room's
        // map piece stays hidden until its room is entered.
        Make("Room1", 0, 0, Map).SetActive(false);
        Make("Room2", 4, 2, Map).SetActive(false);
        var timer = Make("Timer");
        Timer = timer.AddComponent<Text>();

        Player = Make("Player", x, y);
        Add<Gravity>(Player, "_gravity", 30f, "_groundLayers", (LayerMask)(1 << Ground), "_size", new Vector2(1, 1), "_knockBackSpeed", 5f, "_knockBackTime", 0.2f);
        Add<Movement>(Player, "_speed", 4f);
        Add<RegularJump>(Player, "_jumpSpeed", 10f);
        Bars = Enumerable.Range(0, 4).Select(i => Make("Bar" + i, 0, 0, Player).AddComponent<SpriteRenderer>()).ToArray();
        PlayerHealth = Add<Health>(Player, "_baseHealth", 3, "_iFrameTime", 0.5f, "_maxFuel", 2, "_hurtParticles", new[] { Player.AddComponent<ParticleSystem>() },
            "_healthBar", Bars[0], "_fuelBar", Bars[1], "_healthBG", Bars[2], "_fuelBG", Bars[3]);
        Death = Add<DeathCheck>(Player, "m_Obstacles", (LayerMask)(1 << Obstacle), "_enemies", (LayerMask)(1 << Enemy), "m_Bounds", new Vector2(1, 1), "_deathFloor", -10f,
            "_regularCorpse", Prefab("Corpse"), "_fullDeathCorpse", Prefab("FullDeathCorpse"), "_electrifiedCorpse", Prefab("ElectrifiedCorpse"));
        var shot = Shot = Prefab("Shot");
        Add<Projectile>(shot, "_speed", 10f);
        var charged = Prefab("Charged");
        Add<Projectile>(charged, "_speed", 20f);
        var origin = Make("Origin", x, y, Player);
        // This rotation is -90 degrees about z.
        origin.transform.rotation = new Quaternion(0, 0, -0.7071068f, 0.7071068f);
        Add<IntervalFire>(Player, "_player", true, "_projectile", shot, "_chargedProjectile", charged, "_origin", origin.transform, "_fireInterval", 0.25f, "_chargeTime", 1f,
            "_regularColor", new Gradient(), "_chargeColor", new Gradient(), "_menuManager", manager.GetComponent<MenuManager>());
        Player.AddComponent<BoxCollider2D>();
        Player.AddComponent<TrailRenderer>();
        Player.AddComponent<Animator>();
        Box("Floor", 0, -0.5f, 200, 1, Ground);

        // GameManager is added last because its fields reference the parts built above; the
        // manager is activated before the player.
        Game = Add<GameManager>(manager, "_startingPos", new Vector3(x, y), "_player", Player.transform, "_map", Map, "_mapMarker", Make("Marker"), "_mapDeathMarker", Make("DeathMarker"),
            "m_LoadScreenAnim", LoadScreen = Make("LoadScreen").AddComponent<Animator>(), "_speedrunText", Timer, "_speedrunTimer", timer,
            "_backgrounds", new[] { new BackgroundData { Object = Make("Sky"), BackgroundType = Background.None }, new BackgroundData { Object = Make("Cave"), BackgroundType = Background.Cave } },
            "_health", PlayerHealth, "_deathCheck", Death, "_jump", Player.GetComponent<RegularJump>(), "PlayerIntervalFire", Player.GetComponent<IntervalFire>(),
            "SFXManager", manager.GetComponent<SFXManager>(), "HitstopManager", manager.GetComponent<HitstopManager>(), "ShaderManager", manager.GetComponent<ShaderManager>(),
            "ZoneDataManager", manager.GetComponent<ZoneDataManager>(), "LeaderboardUi", manager.GetComponent<LeaderboardUI>(), "AchievementManager", manager.GetComponent<AchievementManager>());
        manager.SetActive(true);
        Player.SetActive(true);
        if (camera)
        {
            var rig = Make("Rig");
            Follow = Add<CameraFollow>(rig, "_player", Player.transform, "_material", ScreenMaterial);
            // The pivot is made at the player's position as its child, so the camera target moves
            // with the player.
            Follow.target = Make("Pivot", x, y, Player);
            Follow.targetPivot = Follow.target.transform;
            Follow.horizontalBound = Follow.verticleBound = 1;
            Follow.cameraSpeed = 0.5f;
            Follow.shakeSpeed = 10;
            Follow.shakeDampening = 1;
            Follow.cam = Make("Camera", 0, 0, rig);
            Follow.cam.AddComponent<Camera>();
            // The rig is activated last, after every CameraFollow field it needs has been set.
            rig.SetActive(true);
        }
    }
}
