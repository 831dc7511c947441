/// <summary>
/// Whether DialogueManager is typing out a line.
/// </summary>
public enum TypingStates
{
    IDLE,
    TYPING
}
