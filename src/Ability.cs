/// <summary>
/// The abilities that GameManager counts as unlocked.
/// </summary>
public enum Ability
{
    ChargeShot
}
