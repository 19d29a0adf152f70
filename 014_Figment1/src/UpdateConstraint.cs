/// <summary>
/// Whether something updates only while visible or always; visible-only is the zero default.
/// </summary>
public enum UpdateConstraint
{
    UpdateWhenVisible = 0,
    AlwaysUpdate = 1,
}
