/// <summary>
/// The input axes that U.GetAxis reads.
/// </summary>
public enum AxisType
{
    HORIZONTAL,
    VERTICAL
}
