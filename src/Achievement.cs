/// <summary>
/// The Steam achievements, by their names on Steam.
/// </summary>
public enum Achievement
{
    HundredPercent,
    Pacifist,
    NoDeaths,
    NoDamage,
    Speedrun
}
