/// <summary>
/// Three axis names, numbered 0 to 2 in declared order.
/// </summary>
public enum Axis
{
    XAxis,
    YAxis,
    ZAxis,
}
