/// <summary>
/// The zones of the map, each with its own palette.
/// </summary>
public enum Zone
{
    Starting,
    Caves
}
