/// <summary>
/// The language a DialogueChunk is written in.
/// </summary>
public enum Languages
{
}
