/// <summary>
/// How a room change moved the player, which sets where DeathCheck's backup respawn point goes.
/// </summary>
public enum TransitionDirection
{
    Up,
    Down,
    Sideways
}
