/// <summary>
/// The input buttons that U.GetButton and U.GetButtonDown read, named as Unity's input buttons.
/// </summary>
public enum ButtonType
{
    MAP,
    FIRE,
    MENU
}
