/*
 * Checks room transitions, the camera rig and locked doors by building a scene with World,
 * stepping frames of 1/60 s and asserting positions, shader values and spawned contents. Rooms are
 * trigger boxes whose SceneTrigger instantiates a contents template while the player is inside,
 * and Spawned counts those copies.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static World;

/// <summary>Rooms, the camera and doors.</summary>
public class RoomTests
{
    /// <summary>
    /// The box is 14.5 by 9.5 and centred at (x, 4.75), so it spans y 0 to 9.5. At x 7.25 it covers
    /// x 0 to 14.5, and Room2 at 21.75 covers 14.5 to 29. The music clip is named after the room so
    /// the playing clip can be checked.
    /// </summary>
    private static SceneTrigger Room(string name, float x, int minX, bool aboveGround, Zone zone)
    {
        var contents = Make(name + "Contents", x, 2, Make("Prefabs"));
        var room = Box(name, x, 4.75f, 14.5f, 9.5f, 0, trigger: true);
        return Add<SceneTrigger>(room, "_mins", new Vector2Int(minX, 0), "_maxs", new Vector2Int(minX + 1, 1), "_aboveGround", aboveGround, "_zone", zone,
            "_contents", contents, "_music", new AudioClip { name = name });
    }

    /// <summary>
    /// Matches only instantiated copies, which carry the (Clone) suffix, and never the template
    /// itself.
    /// </summary>
    private static GameObject[] Spawned(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name + "Contents(Clone)").Select(t => t.gameObject).ToArray();

    [Fact]
    public void WalkingIntoTheNextRoomEasesTheCameraOverWhileTimeStands()
    {
        Reset();
        Build(camera: true, x: 13.5f);
        Room("Room1", 7.25f, 0, true, Zone.Starting);
        Room("Room2", 21.75f, 1, false, Zone.Caves);
        Frames(50);
        Assert.Single(Spawned("Room1"));
        // Time freezes once the player crosses into Room2; 22 frames later Time.time is unchanged
        // while the camera and screen colour are still mid-blend.
        Until(() => Time.timeScale == 0, "Horizontal=1");
        var (start, frozenAt) = (Follow.transform.position.x, Time.time);
        Frames(22, "Horizontal=1");
        Assert.Equal(frozenAt, Time.time);
        Assert.InRange(Follow.transform.position.x, start + 0.1f, 14.4f);
        Assert.InRange(ScreenMaterial.GetColor("_color_4").b, 0.1f, 0.9f);
        Assert.InRange(ScreenMaterial.GetFloat("_threshold"), 0.1f, 0.9f);
        Frames(24, "Horizontal=1");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(new Vector3(14.5f, 0.5f), Follow.transform.position);
        Assert.Equal(new Vector3(14.5f, 0.5f, -10), Follow.cam.transform.position);
        Assert.Equal(new Color(0, 0, 1), ScreenMaterial.GetColor("_color_4"));
        Assert.Equal(0, ScreenMaterial.GetFloat("_threshold"));
        Assert.False(Spawned("Room1").Any());
        Assert.Equal("Room2", Game.GetComponent<AudioSource>().clip.name);
        Assert.True(Map.transform.Find("Room2").gameObject.activeSelf);

        // Asking for the room already entered returns false and leaves time running.
        Assert.False(Follow.TransitionScene(new Vector2Int(1, 0), new Vector2Int(2, 1), null, false, Zone.Caves, Vector3.zero));
        Assert.Equal(1, Time.timeScale);
        Object.Destroy(Spawned("Room2")[0]);
        Frames(1);
        // With its clone destroyed, SetDead(false) respawns the room's contents exactly once.
        Game.SetDead(false);
        Assert.Single(Spawned("Room2"));
    }

    [Fact]
    public void AFallingPlayerFarBelowTheNewRoomIsPulledUpEvenWhenTheTransitionEndsAtOnce()
    {
        Reset();
        Build(camera: true, y: -5);
        Frames(1);
        Follow.TransitionScene(new Vector2Int(0, 1), new Vector2Int(1, 2), null, true, Zone.Starting, Vector3.zero);
        Until(() => Time.timeScale == 1);
        // A mins row of 1 puts the room bottom at 1 * 9.5, and the player ends 0.1875 + 3.5 below
        // it; the row-3 case below gives 3 * 9.5 less the same amounts.
        Assert.Equal(9.5f - 0.1875f - 3.5f, Player.transform.position.y);

        Player.transform.position = new Vector3(2, -5);
        // With a room already queued, the transition below completes inside the call, since no
        // frame runs before timeScale and the Caves colour are checked.
        Game.QueueNewRoom(null, Vector2.zero);
        Follow.TransitionScene(new Vector2Int(0, 3), new Vector2Int(1, 4), null, true, Zone.Caves, Vector3.zero);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(new Color(0, 0, 1), ScreenMaterial.GetColor("_color_4"));
        Assert.Equal(3 * 9.5f - 0.1875f - 3.5f, Player.transform.position.y);
    }

    [Fact]
    public void CameraFollowsThroughItsDeadZoneWithinItsBoundsSnappedAndShaken()
    {
        Reset();
        Build(camera: true, x: 0);
        Follow.ConstrainCam(-100, 100, -100, 100);
        Frames(1);
        Assert.Equal(Vector3.zero, Follow.transform.position);
        Player.transform.position = new Vector3(3, 0.5f);
        Frames(1);
        // Steps of 1 then 1.5 match moving half the gap (cameraSpeed 0.5) per frame toward 2,
        // which is the player's x less the dead-zone bound of 1.
        Assert.Equal(1, Follow.transform.position.x);
        Frames(1);
        Assert.Equal(1.5f, Follow.transform.position.x);
        Follow.transform.position = new Vector3(2.03f, 0);
        Frames(1);
        // The rig rests at 2.03 but its camera child lands on exactly 2.
        Assert.Equal(new Vector3(2, 0, -10), Follow.cam.transform.position);

        Follow.ConstrainCam(5, 5, -100, 100);
        Frames(1);
        Assert.Equal(5, Follow.transform.position.x);
        Follow.OverwriteConstrainCam(7, 7, 0, 0, true, false);
        Frames(1);
        Assert.Equal(new Vector3(7, 0), Follow.transform.position);
        Follow.ConstrainCam(-100, 100, -100, 100);
        Follow.ChangeTarget(Make("Elsewhere", -20, 0.5f));
        Frames(1);
        // This is half the gap from 7 toward -19, the new target's -20 plus the bound: 7 + 0.5 *
        // (-19 - 7) = -6.
        Assert.Equal(-6, Follow.transform.position.x);

        Follow.Shake(1, 2);
        Frames(30);
        Assert.InRange(Follow.shakeIntensity, 0.9f, 1.1f);
        Frames(31);
        Assert.Equal(0, Follow.shakeIntensity);
        Follow.ChangeCameraSize(3);
        Assert.Equal(3, Camera.main.orthographicSize);
    }

    [Fact]
    public void PushingUpAtTheDoorPanelOpensTheDoorForGood()
    {
        Reset();
        Build(camera: true);
        var door = Make("Door1", 10, 1);
        var blocker = Make("Blocker", 10, 1, door);
        Add<LockedDoor>(door, "_blocker", blocker, "_openTime", 0.5f);
        door.SetActive(true);
        var panel = Box("Panel", 6, 1, 1, 2, 0, trigger: true);
        var indicator = Make("Indicator", 6, 2, panel);
        Add<DoorPanel>(panel, "_door", door.GetComponent<LockedDoor>(), "_indicator", indicator);
        Frames(2, "Vertical=1");
        Assert.False(indicator.activeSelf);
        Assert.True(blocker.activeSelf);
        Player.transform.position = new Vector3(6, 0.5f);
        Frames(1);
        Assert.True(indicator.activeSelf);
        Frames(1, "Vertical=0.5");
        // Up at 0.5 is not enough; a full press destroys the panel, shakes the camera and records
        // the door.
        Assert.True(panel);
        Frames(1, "Vertical=1");
        Assert.False(panel);
        Assert.True(Follow.shakeIntensity > 0);
        Assert.True(Game.UnlockedDoors.HasElement("Door1"));
        // At 1/60 s per frame, _openTime 0.5 is 30 frames, so the blocker survives 25 frames and
        // is gone after 31.
        Frames(25);
        Assert.True(blocker.activeSelf);
        Frames(6);
        Assert.False(blocker.activeSelf);

        // A new door with a recorded name opens on its first frame, with no panel involved.
        var again = Make("Door1");
        var blockerAgain = Make("Blocker", 0, 0, again);
        Add<LockedDoor>(again, "_blocker", blockerAgain);
        again.SetActive(true);
        Frames(1);
        Assert.False(blockerAgain.activeSelf);
    }
}
