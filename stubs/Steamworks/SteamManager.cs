// Stand-in for Steamworks.NET's SteamManager and the Steam client: the client is always running and signed in.

/// <summary>
/// Tells whether the Steam client is up; the stand-in client always is.
/// </summary>
public static class SteamManager
{
    public static bool Initialized => true;
}
