/// <summary>
/// The trinkets that GameManager counts as collected.
/// </summary>
public enum TrinketType
{
}
