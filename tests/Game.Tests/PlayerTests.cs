/*
 * Moves the player through frames with held axes such as "Horizontal=1" and checks positions,
 * health, death state and effects against the frames and seconds that pass. Hazards are placed
 * with Box and an Obstacle or Enemy argument. Death is read from Game.m_Dead and a full death from
 * Game._fullDead, and Until waits for the respawn. Health is 3 after Build, so each hit counts
 * down from there.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static World;

/// <summary>The player's body and the death, damage and camera-lead jobs.</summary>
public class PlayerTests
{
    [Fact]
    public void CameraTargetEasesTowardThePlayerLedByItsVelocity()
    {
        Reset();
        Build();
        var target = Make("Target", 0, 0);
        Add<CameraTarget>(target, "m_Grav", Player.GetComponent<Gravity>(), "m_MoveSpeed", 6f, "m_HRatio", 0.5f, "m_VRatio", 0.25f);
        target.SetActive(true);
        Frames(2, "Horizontal=1");
        var before = target.transform.position;
        Frames(1, "Horizontal=1");
        // The assertion expects the target to close a tenth of its gap each frame, which is
        // m_MoveSpeed 6 times 1/60 s. It moves toward a point 2 units ahead of the player, the
        // speed of 4 scaled by m_HRatio 0.5.
        var lead = Player.transform.position + new Vector3(4 * 0.5f, 0);
        Assert.Equal(before.x + (lead.x - before.x) * 0.1f, target.transform.position.x, 3);
    }

    [Fact]
    public void PlayerLandsWalksDiesOnSpikesAndRespawnsWhereItLanded()
    {
        Reset();
        Build(camera: true, y: 3);
        Box("Spikes", 6, 0.25f, 1, 0.5f, Obstacle);
        Frames(80);
        Assert.True(Player.GetComponent<Gravity>().Grounded);
        Assert.InRange(Player.transform.position.y, 0.3f, 0.55f);
        // NewScene records where the player landed, so the respawn later returns to x = 2 at
        // ground height.
        Game.NewScene("Room1", true, null, 0);
        Frames(80);
        Until(() => Game.m_Dead, "Horizontal=1");
        Assert.Equal(2, PlayerHealth.CurrentHealth);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Corpse(Clone)");
        Frames(1);
        Assert.Equal("Death", Sfx.clip.name);
        Assert.Equal(1, Sfx.pitch);
        Assert.True(Follow.shakeIntensity > 0);
        var (deadAt, diedAt) = (Player.transform.position, Time.time);
        // While dead the body stays put even with right held, and respawn comes 1 to 1.05 s after
        // the death.
        Frames(30, "Horizontal=1");
        Assert.Equal(deadAt, Player.transform.position);
        Until(() => !Game.m_Dead);
        Assert.InRange(Time.time - diedAt, 1, 1.05f);
        Assert.Equal(2, Player.transform.position.x);
        Assert.InRange(Player.transform.position.y, 0.4f, 0.7f);
    }

    [Fact]
    public void ObstacleDeathsAreSweptAndHeldOffWhileInvulnerableOrLoadingARoom()
    {
        Reset();
        Build(camera: true, y: 12);
        Box("ThinSpikes", 2, 7, 1, 0.2f, Obstacle);
        Frames(1);
        // A velocity of -600 moves the player 10 units in one 1/60 s frame, from 12 past the
        // 0.2-high spikes at y = 7, yet the death is still caught.
        Player.GetComponent<Gravity>().Velocity = -600;
        Frames(1);
        Assert.True(Player.transform.position.y < 6.5f);
        Assert.True(Game.m_Dead);

        Reset();
        Build(camera: true);
        Box("Spikes", 2, 0.25f, 1, 0.5f, Obstacle);
        // The spikes overlap the start, so death waits first on invulnerability and then on the
        // queued room, and comes only after EndOfRoomTransition.
        PlayerHealth.SetInvuln(true);
        Frames(5);
        Assert.False(Game.m_Dead);
        PlayerHealth.SetInvuln(false);
        Game.QueueNewRoom(null, Vector2.zero);
        Frames(5);
        Assert.False(Game.m_Dead);
        Game.EndOfRoomTransition();
        Frames(1);
        Assert.True(Game.m_Dead);
    }

    [Fact]
    public void ADeathSoonAfterANewResetPointRespawnsAtTheBackupPoint()
    {
        Reset();
        Build(camera: true);
        Frames(90);
        // The reset point set only ten frames before the death is passed over for the backup, and
        // the player lands one unit above the backup at (1, 2).
        Death.UpdateBackupResetPos(new Vector2(1, 1), TransitionDirection.Up);
        Frames(90);
        Death.UpdateResetPos(new Vector2(3, 0.5f));
        Frames(10);
        Death.Die();
        Until(() => !Game.m_Dead);
        Assert.Equal(new Vector3(1, 2), Player.transform.position);
    }

    [Fact]
    public void AFullDeathSendsThePlayerBackToTheStartWithHealthRefilled()
    {
        Reset();
        Build(camera: true);
        Frames(1);
        PlayerHealth.SetHealth(1);
        // Falling to y = -11 takes the last health point, so this is a full death. Respawn takes 2
        // to 2.05 s and refills health to 3.
        Frames(31);
        Player.transform.position = new Vector3(5, -11);
        Frames(1);
        Assert.True(Game.m_Dead);
        Assert.Equal(0, PlayerHealth.CurrentHealth);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "FullDeathCorpse(Clone)");
        var diedAt = Time.time;
        Until(() => !Game.m_Dead);
        Assert.InRange(Time.time - diedAt, 2, 2.05f);
        Assert.Equal(3, PlayerHealth.CurrentHealth);
        Assert.Equal(2, Player.transform.position.x);

        Death.Electrify();
        Assert.True(Game._fullDead);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "ElectrifiedCorpse(Clone)");
    }

    [Fact]
    public void TouchingAnEnemyCostsHealthWithHitstopSoundParticlesAndKnockback()
    {
        Reset();
        Build(camera: true);
        Frames(31);
        // The enemy at x = 2.8 touches the player. The contact costs one health, pauses the
        // enemy's fire, sets hitstop 0.1 and knocks the player left even with right held.
        var enemy = Box("Enemy", 2.8f, 0.5f, 1, 1, Enemy);
        var ai = Add<EnemyAI>(enemy, "_range", 10f, "_pauseTime", 2f);
        Frames(1);
        Assert.Equal(2, PlayerHealth.CurrentHealth);
        Assert.False(ai.CanFire());
        Assert.Equal(0.1f, Time.timeScale);
        Assert.True(Player.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal("Damage", Player.GetComponent<Animator>().lastTrigger);
        var hitAt = Player.transform.position.x;
        Frames(3, "Horizontal=1");
        Assert.True(Player.transform.position.x < hitAt);
        Assert.Equal("TakeDamageEnemy", Sfx.clip.name);
        // Three more frames of contact cost no further health.
        Frames(3);
        Assert.Equal(2, PlayerHealth.CurrentHealth);

        Reset();
        Build(camera: true);
        Frames(1);
        // With one health point left, enemy contact is a full death.
        PlayerHealth.SetHealth(1);
        Frames(31);
        Box("Enemy", 2.8f, 0.5f, 1, 1, Enemy);
        Frames(1);
        Assert.Equal(0, PlayerHealth.CurrentHealth);
        Assert.True(Game._fullDead);
    }

    [Fact]
    public void HealthRefusesDamageWhileDeadWithinIFramesOrInvulnerable()
    {
        Reset();
        Build();
        Frames(31);
        // A hit that leaves health above zero returns false. This one takes health from 3 to 2,
        // and the next call falls within the invincibility frames.
        Assert.False(PlayerHealth.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero));
        Assert.False(PlayerHealth.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero));
        Assert.Equal(2, PlayerHealth.CurrentHealth);
        Frames(90);
        PlayerHealth.SetInvuln(true);
        Assert.False(PlayerHealth.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero));
        Assert.Equal(2, PlayerHealth.CurrentHealth);
        PlayerHealth.SetInvuln(false);
        // Once invulnerability is off, this hit lands (2 to 1) and still returns false. 90 frames
        // later the hit that empties health returns true, and a later one while dead changes
        // nothing.
        Assert.False(PlayerHealth.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero));
        Frames(90);
        Assert.True(PlayerHealth.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero));
        Frames(90);
        Assert.False(PlayerHealth.TakeDamage(1, Health.DamageSource.Obstacle, Vector3.zero));
        Assert.Equal(0, PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void BarsFollowHealthAndFuelWhichStayWithinTheirLimits()
    {
        Reset();
        Build();
        Frames(1);
        // Bars[0] is 0.5 wide per health point: 3 points give 1.5, 1 gives 0.5 and 6 gives 3.
        Assert.Equal(new[] { new Vector2(1.5f, 0.5f), new Vector2(1, 0.5f), new Vector2(1.5f, 0.5f), new Vector2(1, 0.5f) }, Bars.Select(b => b.size));
        Assert.True(PlayerHealth.ChangeFuelWithCheck(-5));
        Assert.False(PlayerHealth.ChangeFuelWithCheck(-1));
        Assert.Equal(-1.5f, Bars[1].size.x);
        PlayerHealth.ResetFuel();
        // After ResetFuel, adding 5 leaves Bars[1] at its starting width of 1, so fuel doesn't
        // rise past its limit.
        Assert.True(PlayerHealth.ChangeFuelWithCheck(5));
        Assert.Equal(1, Bars[1].size.x);
        PlayerHealth.ChangeHealth(-2);
        Assert.Equal(0.5f, Bars[0].size.x);
        for (var i = 0; i < 5; i++)
        {
            PlayerHealth.IncreaseHealth();
            PlayerHealth.IncreaseFuel();
        }
        Assert.Equal(6, PlayerHealth.CurrentHealth);
        Assert.Equal(new[] { new Vector2(3, 0.5f), new Vector2(1.5f, 0.5f), new Vector2(3, 0.5f), new Vector2(1.5f, 0.5f) }, Bars.Select(b => b.size));
    }
}
