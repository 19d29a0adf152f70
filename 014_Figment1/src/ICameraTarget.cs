using UnityEngine;

/// <summary>
/// A camera target; each member returns null when the target has no say in that setting.
/// </summary>
public interface ICameraTarget
{
    bool? UseMaxTargetZoom { get; }

    Vector3? GetTargetPosition(Vector3 defaultPosition);

    Vector3? GetTargetOffset(Vector3 defaultOffset);

    float? GetOrthographicSize(float defaultSize);

    float? GetOrthographicScale();

    float? GetTargetZoom();
}
