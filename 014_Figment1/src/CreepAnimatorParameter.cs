/// <summary>
/// Creep animator parameters, found by name (see AnimatorParameterWrapper).
/// </summary>
public enum CreepAnimatorParameter
{
    IsVisible,
    IsHurt,
    LandedState,
    GroundState,
}
