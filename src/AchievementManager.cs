using Steamworks;
using UnityEngine;

/// <summary>
/// Unlocks Steam achievements by their names.
/// </summary>
public class AchievementManager : MonoBehaviour
{
    public void UnlockAchievement(Achievement achievement)
    {
        SteamUserStats.SetAchievement(achievement.ToString());
        SteamUserStats.StoreStats();
    }
}
