using UnityEngine;

/// <summary> Allows a camera to be disabled without disabling the entire object.</summary>
public sealed class ControlledCamera : MonoBehaviour, IEnableable
{
    /// <see cref="camera" />
    public new Camera camera;

    private void Reset()
    {
        camera = GetComponent<Camera>();
    }

    public bool IsActive
    {
        // Toggles only the Camera component, leaving the GameObject and its other components
        // active.
        get { return camera.enabled; }
        set { camera.enabled = value; }
    }
}
