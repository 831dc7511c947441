/// <summary>
/// A PlayerTrigger subclass that adds no members of its own.
/// </summary>
public class DialogueInstance : PlayerTrigger
{
}
