/// <summary>
/// The controller whose prompts DialogueManager.FormatString shows.
/// </summary>
public enum ControlType
{
    XBOX,
    KEYBOARD,
    PS4
}
