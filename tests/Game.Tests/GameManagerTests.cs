/*
 * Drives GameManager through its public calls and held inputs, then checks what it leaves in the
 * save file, PlayerPrefs, the map, the timer text and achievements. SaveDatas wraps a dictionary
 * keyed by slot, and PREF_SAVE_SLOT picks the slot that Save writes. Loading the scene registered
 * with Host.Scene again yields a fresh GameManager that reads the file back. Achievements are read
 * for whichever user SteamFriends.SignIn named last, and a new sign-in starts with none.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static World;

/// <summary>GameManager's jobs: saves, the map, the timer, resets, practice mode, rooms and progression.</summary>
public class GameManagerTests
{
    /// <summary>
    /// Both slots live in this one file, so slot 1's percentage is read back from it too.
    /// </summary>
    private static string SaveFile => Path.Combine(Application.persistentDataPath, "savedata.dat");

    private static bool Achieved(Achievement achievement) => SteamUserStats.GetAchievement(achievement.ToString(), out var achieved) && achieved;

    [Fact]
    public void SaveWritesTheSlotAndANewGameManagerLoadsItBack()
    {
        Reset();
        SteamFriends.SignIn("saver");
        Host.Scene("Main", () => Build());
        SceneManager.LoadScene("Main");
        Frames(1);
        Game.KilledEnemies.AddElementWithCheck("Boss A", false);
        Game.CollectedTrinkets.AddElementWithCheck("Gem", false);
        Game.UnlockedDoors.AddElementWithCheck("Door1", false);
        Game.ActivatePracticeMode();
        Game.NewScene("Room2", true, null, 0);
        Game.SetCheckpoint(new Vector3(7, 2));
        // One boss, one trinket and one door make this slot 50 percent.
        Game.Save();
        Assert.True(File.Exists(SaveFile));
        Assert.Equal(50, Game.GetSaveFilePercentage(0));
        // Saving with the pref at 1 copies the same progress into slot 1. The pref goes back to 0
        // so the reload below reads slot 0, and WipeData clears slot 1 alone.
        PlayerPrefs.SetInt(GameManager.PREF_SAVE_SLOT, 1);
        Game.Save();
        PlayerPrefs.SetInt(GameManager.PREF_SAVE_SLOT, 0);
        Assert.Equal(50, Game.GetSaveFilePercentage(1));
        Game.WipeData(1);
        Assert.Equal(0, Game.GetSaveFilePercentage(1));

        // The reloaded GameManager gets everything below from the save file, including the active
        // map room, practice mode and the checkpoint (7, 2).
        SceneManager.LoadScene("Main");
        Assert.True(Game.KilledEnemies.HasElement("Boss A"));
        Assert.True(Game.CollectedTrinkets.HasElement("Gem"));
        Assert.True(Game.UnlockedDoors.HasElement("Door1"));
        Assert.True(Map.transform.Find("Room2").gameObject.activeSelf);
        Assert.False(Map.transform.Find("Room1").gameObject.activeSelf);
        Assert.True(Game.PracticeMode);
        Assert.Equal(new Vector3(7, 2), Player.transform.position);
        Assert.Equal(50, Game.GetSaveFilePercentage(0));
        Assert.Equal(0, Game.GetSaveFilePercentage(1));

        // Two more boss kills make the next Save grant HundredPercent.
        Assert.False(Achieved(Achievement.HundredPercent));
        Game.KilledEnemies.AddElementWithCheck("Boss B", false);
        Game.KilledEnemies.AddElementWithCheck("Boss C", false);
        Game.Save();
        Assert.True(Achieved(Achievement.HundredPercent));

        // An empty file loads as fresh progress, and a one-byte file must load and then save again
        // without throwing.
        File.WriteAllBytes(SaveFile, new byte[0]);
        SceneManager.LoadScene("Main");
        Assert.False(Game.KilledEnemies.HasElement("Boss A"));
        File.WriteAllBytes(SaveFile, new byte[] { 1 });
        SceneManager.LoadScene("Main");
        Game.Save();
    }

    [Fact]
    public void TheMapShowsWhileHeldAndCentresOnTheRoomEntered()
    {
        Reset();
        Build();
        Frames(1);
        Assert.False(Map.activeSelf);
        Assert.False(Timer.gameObject.activeSelf);
        // The map shows only while Map is held: two held frames show it with a Marker, and one
        // released frame hides it.
        Frames(2, "Map");
        Assert.True(Map.activeSelf);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Marker");
        Frames(1);
        Assert.False(Map.activeSelf);
        // Entering Room2 turns on its map piece, records the visit and shifts the whole map to
        // (-4, -2).
        Game.SetMapRoom("Room2");
        Assert.True(Map.transform.Find("Room2").gameObject.activeSelf);
        Assert.True(Game.VisitedRooms.HasElement("Room2"));
        Assert.Equal(new Vector3(-4, -2), Map.transform.localPosition);
    }

    [Fact]
    public void TheSpeedrunTimerRunsFromTheSavedTimeAndEndGameFreezesItAndUnlocksByTheRun()
    {
        Reset();
        var empty = new List<string>();
        // Writing the slot directly stores 3723000 ms as the run time, so the timer starts from a
        // known value.
        using (var file = File.Create(SaveFile))
        {
            new BinaryFormatter().Serialize(file, new SaveDatas(new Dictionary<int, SaveData> { [0] = new SaveData(empty, empty, empty, empty, empty, 3723000, 0, 0, false, false, false, false) }));
        }
        PlayerPrefs.SetInt(GameManager.PREF_SPEEDRUN_TIMER, 1);
        SteamFriends.SignIn("runner");
        Build();
        Frames(1);
        Assert.True(Timer.gameObject.activeSelf);
        // 3723000 ms is 1 h 2 min 3 s, shown without milliseconds while the timer runs.
        Assert.Equal("01:02:03", Timer.text);
        Assert.Equal(3723000, Game.GetSaveFileTime(0));
        // EndGame adds milliseconds and freezes the text, so two more frames leave it unchanged.
        Game.EndGame();
        Assert.StartsWith("01:02:03.", Timer.text);
        var final = Timer.text;
        Frames(2);
        Assert.Equal(final, Timer.text);
        Assert.Equal("< CREDITS >", Title.text);
        Assert.True(Achieved(Achievement.Pacifist) && Achieved(Achievement.NoDeaths) && Achieved(Achievement.NoDamage));
        // Speedrun isn't granted for 3723000 ms but is granted below for 60000 ms. The kill and
        // the damage there cost Pacifist and NoDamage, while NoDeaths still holds.
        Assert.False(Achieved(Achievement.Speedrun));

        SteamFriends.SignIn("quick but rough");
        Game.DoKill();
        Game.TakeDamage();
        Game.CheckEndGameAchievements(60000);
        Assert.True(Achieved(Achievement.Speedrun) && Achieved(Achievement.NoDeaths));
        Assert.False(Achieved(Achievement.Pacifist) || Achieved(Achievement.NoDamage));
    }

    [Fact]
    public void QuickResetRespawnsAtTheStartAndReloadWipesTheSlot()
    {
        Reset();
        Host.Scene("Main", () => Build());
        SceneManager.LoadScene("Main");
        Frames(1);
        Player.transform.position = new Vector3(9, 0.5f);
        // Respawn does nothing until UpdateQuickReset(1) turns quick reset on. After that it
        // returns the player to x = 2.
        Frames(1, "Respawn");
        Assert.Equal(9, Player.transform.position.x);
        Game.UpdateQuickReset(1);
        Frames(1);
        Frames(1, "Respawn");
        Assert.Equal(2, Player.transform.position.x);
        Game.KilledEnemies.AddElementWithCheck("Boss A", true);
        var before = Game;
        // Reload makes a new GameManager and wipes the slot, dropping the kill just recorded and
        // leaving 0 percent.
        Frames(1, "Reload");
        Assert.NotSame(before, Game);
        Assert.Empty(Game.KilledEnemies.data);
        Assert.Equal(0, Game.GetSaveFilePercentage(0));
    }

    [Fact]
    public void PracticeModeSetsTimeScaleAndHealthAndReturnsToTheRememberedSpot()
    {
        Reset();
        Build();
        // Alpha5 is ignored outside practice mode. Inside it, the key sets the time scale to 0.5
        // and stores that value in PREF_TIMESCALE.
        Frames(1, "Alpha5");
        Assert.Equal(1, Time.timeScale);
        Game.ActivatePracticeMode();
        Frames(1);
        Frames(1, "Alpha5");
        Assert.Equal(0.5f, Time.timeScale);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat(GameManager.PREF_TIMESCALE));
        // With H held, Alpha0 sets health to 10 rather than changing the time scale.
        Frames(1, "H");
        Frames(1, "H", "Alpha0");
        Assert.Equal(10, PlayerHealth.CurrentHealth);
        Assert.Equal(0.5f, Time.timeScale);
        // Minus remembers the spot. Equals brings the player back to it from x = 8 and refills
        // health from 1 to 10.
        Frames(1, "Minus");
        var spot = Player.transform.position;
        Player.transform.position = new Vector3(8, 0.5f);
        PlayerHealth.SetHealth(1);
        Frames(1, "Equals");
        Assert.Equal(spot.x, Player.transform.position.x);
        Assert.Equal(10, PlayerHealth.CurrentHealth);
    }

    [Fact]
    public void RoomsLoadWithFadesPlacementBackgroundsAndTheTransitionJump()
    {
        Reset();
        Build(camera: true);
        var prefabs = Make("Prefabs");
        var (roomA, roomB) = (Make("RoomA", 0, 0, prefabs), Make("RoomB", 0, 0, prefabs));
        Host.Set(Game, "_registeredLevelPieces", new[] { roomA, roomB });
        Host.Set(Game, "_checkPointLevel", "RoomB");
        Host.Set(Game, "_checkPointPosition", new Vector3(9, 1));
        var musicSource = Game.GetComponent<AudioSource>();
        Frames(1);
        Game.m_CurrentLevel = UnityEngine.Object.Instantiate(roomA);
        // Queueing starts the long fade-in and a transition, but the player moves to (6, 3) only
        // when LoadNewRoom runs.
        Game.QueueNewRoom(roomB, new Vector2(6, 3), true, false, true);
        Assert.Equal("FadeInLong", LoadScreen.lastTrigger);
        Assert.True(Game.LevelTransitioning);
        Game.LoadNewRoom();
        Assert.Equal(new Vector3(6, 3), Player.transform.position);
        // With a full death pending, NewRoomLoaded refills health to 3, gives the player an upward
        // velocity of 10 and puts up the Cave background with no Sky. The old room clone is gone a
        // frame later.
        Game._fullDead = true;
        PlayerHealth.SetHealth(1);
        Game.NewRoomLoaded(UnityEngine.Object.FindObjectsOfType<Transform>().Single(t => t.name == "RoomB(Clone)").gameObject, Background.Cave);
        Assert.Equal("FadeOutLong", LoadScreen.lastTrigger);
        Assert.Equal(3, PlayerHealth.CurrentHealth);
        Assert.Equal(10, Player.GetComponent<Gravity>().Velocity);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Cave");
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "Sky");
        Frames(1);
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "RoomA(Clone)");
        Game.EndOfRoomTransition();
        Assert.False(Game.LevelTransitioning);
        Game.ResetToCheckpoint();
        Game.LoadNewRoom();
        Assert.Equal(new Vector3(9, 1), Player.transform.position);

        Frames(90);
        var music = new AudioClip { name = "Deeper" };
        Game.NewScene("Room2", true, music, 1);
        Assert.Same(music, musicSource.clip);
        Assert.True(musicSource.isPlaying);
        var entered = Player.transform.position;
        // Dying after NewScene respawns the player one unit above the spot where Room2 was
        // entered.
        Death.Die();
        Until(() => !Game.m_Dead);
        Assert.Equal(entered + new Vector3(0, 1), Player.transform.position);
    }

    [Fact]
    public void ProgressionCountsEachThingOnceAndFormatsTimes()
    {
        Reset();
        Build();
        Frames(1);
        // Each grant is true only the first time, and two KilledBoss calls in Room1 leave a single
        // entry.
        Assert.True(Game.CollectTrinket(default));
        Assert.False(Game.CollectTrinket(default));
        Assert.True(Game.UnlockAbility(Ability.ChargeShot));
        Assert.False(Game.UnlockAbility(Ability.ChargeShot));
        Assert.True(U.Can(Ability.ChargeShot));
        Assert.True(Game.ActivatePortal(default));
        Assert.False(Game.ActivatePortal(default));
        Game.SetMapRoom("Room1");
        Assert.False(Game.CheckBoss());
        Game.KilledBoss();
        Game.KilledBoss();
        Assert.True(Game.CheckBoss());
        Assert.Single(Game.KilledEnemies.data);

        Host.Set(Game, "m_CurrentLevelData", new LevelData(false, false, false, 10));
        // The slower run of 8 doesn't replace the best of 5, and the first run's gem stays
        // collected. Afterwards the player can't move, even with Horizontal held.
        Game.EndLevel(true, false, 5, 1);
        Game.EndLevel(false, false, 8, 1);
        Assert.Equal(5, Game.BestTime());
        Assert.True(Game.GemCollected());
        var still = Player.transform.position;
        Frames(5, "Horizontal=-1");
        Assert.Equal(still, Player.transform.position);

        // 61.5 s is 1 min, 1 s and 0.5 s shown as 50. AddZerosToTimeString drops the fraction and
        // pads to two digits.
        Assert.Equal("01:01:50", GameManager.GetFormattedTimeString(61.5f));
        Assert.Equal(new[] { "00", "05", "12" }, new[] { 0.5f, 5, 12 }.Select(GameManager.AddZerosToTimeString));
        // 3723456 ms is 1 h 2 min 3.456 s, or 62 min 3.456 s.
        Assert.Equal(new[] { "01:02:03", "01:02:03.456", "62:03.456" },
            new[] { U.HumanReadableSpeedrunFormat(3723456), U.HumanReadableSpeedrunMilliseconds(3723456), U.HumanReadableMilliseconds(3723456) });
        Game.Money = 5;
        // HasMoney passes when Money is at least the value, so 5 passes and 6 fails. None passes
        // for any value, and HasGrapple throws.
        Assert.True(DialogueCondition.CheckCondition(DialogueCondition.Type.None, 100));
        Assert.True(DialogueCondition.CheckCondition(DialogueCondition.Type.HasMoney, 5));
        Assert.False(DialogueCondition.CheckCondition(DialogueCondition.Type.HasMoney, 6));
        Assert.Throws<ArgumentOutOfRangeException>(() => DialogueCondition.CheckCondition(DialogueCondition.Type.HasGrapple, 0));
    }

    [Fact]
    public void ExtensionsKeepTheirRules()
    {
        Reset();
        // With a dead zone of 0.2, 0.1 gives 0. SignWithDefault gives its default 7 for 0.1 and -1
        // for -0.3.
        Assert.Equal(new[] { 0f, -1f, 1f }, new[] { 0.1f.Sign(0.2f), (-0.5f).Sign(0.2f), 0.3f.Sign() });
        Assert.Equal(new[] { 7f, -1f }, new[] { 0.1f.SignWithDefault(7), (-0.3f).SignWithDefault(7) });
        // For a size of 4, 3 + 2 wraps to 1 and 0 - 1 wraps to 3.
        Assert.Equal(new[] { 1, 3 }, new[] { 3.AddLooped(2, 4), 0.AddLooped(-1, 4) });
        var list = Enumerable.Range(0, 10).ToList();
        list.Randomise();
        Assert.Equal(Enumerable.Range(0, 10), list.OrderBy(i => i));
        // Padding never cuts, so 1234 stays whole with a width of 2, and long.MaxValue clamps to
        // int.MaxValue.
        Assert.Equal(new[] { "007", "1234" }, new[] { 7.ToZeroFilledString(3), 1234.ToZeroFilledString(2) });
        Assert.Equal(new[] { int.MaxValue, 5 }, new[] { long.MaxValue.Int32SafeValue(), 5L.Int32SafeValue() });
        var box = Box("Box", 2, 2, 2, 2, 0).GetComponent<BoxCollider2D>();
        Assert.True(new Vector3(2.5f, 2.9f).IsInAABB(box));
        Assert.False(new Vector3(3, 2).IsInAABB(box));

        Build();
        var doors = Enumerable.Range(0, 2).Select(i => Make("Door" + i)).ToArray();
        var blockers = doors.Select(d => Make("Blocker", 0, 0, d)).ToArray();
        var locks = doors.Select((d, i) => Add<LockedDoor>(d, "_blocker", blockers[i])).ToArray();
        Array.ForEach(doors, d => d.SetActive(true));
        Frames(1);
        // UnlockAll hides each blocker and records each door, Door1 included. LockAll shows the
        // blockers again.
        locks.UnlockAll();
        Frames(1);
        Assert.All(blockers, b => Assert.False(b.activeSelf));
        Assert.True(Game.UnlockedDoors.HasElement("Door1"));
        locks.LockAll();
        Assert.All(blockers, b => Assert.True(b.activeSelf));
    }
}
