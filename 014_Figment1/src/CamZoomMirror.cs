using UnityEngine;

/// <summary>
/// Clones the size of the main camera.
/// </summary>
[RequireComponent(typeof(Camera))]
public sealed class CamZoomMirror : MonoBehaviour {
    private Camera cachedCamera;

    private void Start() {
        cachedCamera = GetComponent<Camera>();
        // Copies the size after the main camera controller moves, so both cameras frame the same
        // area.
        CameraManager.CameraController.OnPostMove += MatchSize;
    }

    private void MatchSize(Camera camera) {
        cachedCamera.orthographicSize = camera.orthographicSize;
    }
}
