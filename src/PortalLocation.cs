/// <summary>
/// The portals that GameManager counts as activated.
/// </summary>
public enum PortalLocation
{
}
