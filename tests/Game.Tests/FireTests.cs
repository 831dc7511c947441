/*
 * Runs the fire, enemy, hitstop, delayed-collider and menu components through whole frames and
 * checks counts of live Projectile objects, positions, names, trail gradients, Time.timeScale and
 * active flags. Frames and Until advance time with the named inputs held, at 60 frames per second,
 * as the 10/60 step of a shot and the half-second delay landing near frame 30 show.
 */
using UnityEngine;
using Xunit;
using static World;

/// <summary>Firing, enemies, hitstop, delayed colliders and the menu.</summary>
public class FireTests
{
    private static Projectile[] Shots() => Object.FindObjectsOfType<Projectile>();

    [Fact]
    public void HoldingFireSendsAShotEachIntervalFromEachOriginAlongItsUp()
    {
        Reset();
        Build();
        Frames(20, "Fire");
        var shot = Assert.Single(Shots()).transform;
        var from = shot.position;
        Frames(1, "Fire");
        // One 1/60 s frame moves the shot 10/60 along x and not at all in y, a speed of 10 units
        // per second.
        Assert.Equal(from.x + 10 / 60f, shot.position.x, 4);
        Assert.Equal(from.y, shot.position.y, 4);
        var fire = Player.GetComponent<IntervalFire>();
        Host.Set(fire, "_origin2", Make("Origin2", 2, 1, Player).transform);
        // With a second origin, the next fifteen frames bring one more volley from both origins,
        // so one shot becomes three.
        Frames(15, "Fire");
        Assert.Equal(3, Shots().Length);

        fire.IncreaseFireRate();
        // The fifth to the seventh shot spans one two-origin volley at the raised rate, expected
        // within 0.2 to 0.22 s.
        Until(() => Shots().Length == 5, "Fire");
        var firedAt = Time.time;
        Until(() => Shots().Length == 7, "Fire");
        Assert.InRange(Time.time - firedAt, 0.2f, 0.22f);
    }

    [Fact]
    public void AChargeShotFollowsAWaitOnceUnlockedAndNothingFiresWhileDeadOrInTheMenu()
    {
        Reset();
        Build();
        var fire = Player.GetComponent<IntervalFire>();
        var (regular, charge) = (new Gradient(), new Gradient());
        Host.Set(fire, "_regularColor", regular);
        Host.Set(fire, "_chargeColor", charge);
        var trail = Player.GetComponent<TrailRenderer>();
        Frames(70);
        Assert.Null(trail.colorGradient);
        Game.UnlockAbility(Ability.ChargeShot);
        Frames(1);
        Assert.Same(charge, trail.colorGradient);
        Frames(1, "Fire");
        Assert.Equal("Charged(Clone)", Assert.Single(Shots()).name);
        Frames(16, "Fire");
        Assert.Same(regular, trail.colorGradient);
        Assert.Equal("Shot(Clone)", Shots()[1].name);

        // Neither death nor an open menu lets Fire through, and after the menu closes the next
        // shot comes only on the 15th or 16th frame of holding Fire.
        Game.m_Dead = true;
        Frames(30, "Fire");
        Assert.Equal(2, Shots().Length);
        Game.m_Dead = false;
        Frames(1, "Menu");
        Frames(30, "Fire");
        Assert.Equal(2, Shots().Length);
        Frames(1, "Menu");
        Frames(14, "Fire");
        Assert.Equal(2, Shots().Length);
        Frames(2, "Fire");
        Assert.Equal(3, Shots().Length);
    }

    [Fact]
    public void AnEnemyFiresEachIntervalWhileThePlayerIsNearAndARefusedTurnStillWaits()
    {
        Reset();
        Build();
        var room = Make("RoomContents");
        var enemy = Make("Enemy", 6, 0.5f, room);
        Add<EnemyAI>(enemy, "_range", 5f, "_pauseTime", 1f);
        Add<IntervalFire>(enemy, "_projectile", Shot, "_origin", Make("Origin", 5.5f, 0.5f, enemy).transform, "_fireInterval", 1f);
        room.SetActive(true);
        // With a one-second interval the first shot comes between frames 59 and 63, parented to
        // the room.
        Frames(58);
        Assert.Empty(Shots());
        Frames(5);
        Assert.Same(room.transform, Assert.Single(Shots()).transform.parent);
        Player.transform.position = new Vector3(20, 0.5f);
        Frames(70);
        Player.transform.position = new Vector3(2, 0.5f);
        // The turn refused while the player was away, near frame 120, still restarts the
        // one-second wait, so the next shot comes 46 to 55 frames after the return, not at once.
        Frames(45);
        Assert.Single(Shots());
        Frames(10);
        Assert.Equal(2, Shots().Length);
    }

    [Fact]
    public void HitstopsSlowTimeForTheirRealDurationAndRestartOnANewRequest()
    {
        Reset();
        Build();
        Frames(1);
        // Durations run in real frames despite the 0.1 scale: the second request 18 frames in
        // restarts the hitstop, which is still on 18 frames later, 36 after the first, and over 31
        // frames after the restart.
        Game.HitstopManager.PlayerHitstop();
        Assert.Equal(0.1f, Time.timeScale);
        Frames(18);
        Game.HitstopManager.PlayerHitstop();
        Frames(18);
        Assert.Equal(0.1f, Time.timeScale);
        Frames(13);
        Assert.Equal(1, Time.timeScale);

        Game.HitstopManager.PlayerHitstop();
        // An enemy hitstop asked for right after a player one takes over at 0.5. It ends within 13
        // frames, and then the player's 0.1 resumes until it also ends within 18 more.
        Game.HitstopManager.EnemyHitstop();
        Assert.Equal(0.5f, Time.timeScale);
        Frames(13);
        Assert.Equal(0.1f, Time.timeScale);
        Frames(18);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void DelayColliderAddsItsTriggerCircleOnlyAfterTheDelay()
    {
        Reset();
        var shot = Make("Shot");
        Add<DelayCollider>(shot, "_delay", 0.5f, "_radius", 0.3f);
        shot.SetActive(true);
        // 0.5 s is 30 frames: there is no circle at frame 29, and it exists by frame 32.
        Frames(29);
        Assert.Null(shot.GetComponent<CircleCollider2D>());
        Frames(3);
        var circle = shot.GetComponent<CircleCollider2D>();
        Assert.Equal(0.3f, circle.radius);
        Assert.True(circle.isTrigger);
    }

    [Fact]
    public void TheMenuButtonOpensAndClosesTheMenuWithItsItemsUnselected()
    {
        Reset();
        Build();
        var item = Make("Item");
        var highlight = Make("Highlight", 0, 0, item);
        Host.Set(Game.GetComponent<MenuManager>(), "_items", new[] { Add<MenuItem>(item, "_highlight", highlight) });
        Frames(1, "Menu");
        Assert.True(Game.GetComponent<MenuManager>().Active);
        Assert.True(item.activeSelf);
        Assert.False(highlight.activeSelf);
        Frames(1);
        Frames(1, "Menu");
        Assert.False(Game.GetComponent<MenuManager>().Active);
        Assert.False(item.activeSelf);
    }
}
