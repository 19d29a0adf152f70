/// <summary>
/// Six comparison operators, with IsEqualTo as the zero default.
/// </summary>
public enum VariableComparison
{
    IsEqualTo = 0,
    IsNotEqualTo = 1,
    IsLessThan = 2,
    IsGreaterThan = 3,
    IsLessThanOrEqualTo = 4,
    IsGreaterThanOrEqualTo = 5,
}
