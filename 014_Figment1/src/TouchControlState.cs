/// <summary>
/// Touch control states of default, active or inactive, with Default as 0.
/// </summary>
public enum TouchControlState
{
    Default = 0,
    Active = 1,
    Inactive = 2,
}
