/*
 * Holds one save slot: names of enemies, doors, trinkets, rooms and zones recorded, the time
 * played, the checkpoint point and four run flags. Each list holds strings, and the checkpoint is
 * kept as two floats.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One save slot: what the player has done, the time played and the checkpoint.
/// </summary>
[Serializable]
public class SaveData
{
    public List<string> Enemies;
    public List<string> Doors;
    public List<string> Trinkets;
    public List<string> Rooms;
    public List<string> Zones;
    public long PreviousTime;
    public float CheckpointPositionX;
    public float CheckpointPositionY;
    public bool HasKilled;
    public bool HasDied;
    public bool HasTakenDamage;
    public bool PracticeMode;

    /// <summary>
    /// Stores the given lists by reference, so later changes to a caller's list show up in this
    /// slot.
    /// </summary>
    public SaveData(List<string> enemies, List<string> doors, List<string> trinkets, List<string> rooms, List<string> zones, long previousTime, float checkpointPositionX, float checkpointPositionY, bool hasKilled, bool hasDied, bool hasTakenDamage, bool practiceMode)
    {
        Enemies = enemies;
        Doors = doors;
        Trinkets = trinkets;
        Rooms = rooms;
        Zones = zones;
        PreviousTime = previousTime;
        CheckpointPositionX = checkpointPositionX;
        CheckpointPositionY = checkpointPositionY;
        HasKilled = hasKilled;
        HasDied = hasDied;
        HasTakenDamage = hasTakenDamage;
        PracticeMode = practiceMode;
    }
}
