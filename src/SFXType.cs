/// <summary>
/// The sound effects that SFXManager plays.
/// </summary>
public enum SFXType
{
    TrinketCollect,
    Death,
    TakeDamageCommon,
    TakeDamageObstacle,
    TakeDamageEnemy
}
