/// <summary>
/// The backdrop that GameManager shows behind a room.
/// </summary>
public enum Background
{
    None,
    Cave
}
