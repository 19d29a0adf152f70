/// <summary>
/// A camera target that CombinedCameraTarget blends with the others by Weight.
/// </summary>
public interface IWeightedCameraTarget : ICameraTarget
{
    float Weight { get; }
}
