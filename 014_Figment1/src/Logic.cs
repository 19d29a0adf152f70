/// <summary>
/// Five logic operators, with OR as the zero default.
/// </summary>
public enum Logic
{
    OR = 0,
    AND = 1,
    NOR = 2,
    NAND = 3,
    XOR = 4,
}
