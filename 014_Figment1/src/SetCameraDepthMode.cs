using UnityEngine;

/// <summary>
/// Script that sets the camera depth mode.
/// </summary>
/// <remarks>
/// The requirements for the shader code moves to depth mode to depth mode is:
/// 
/// * Ensure your shader includes UnityCG.cginc.
/// * Add a SAMPLER2D uniform. You can name it either of _CameraDepthTexture, _CameraDepthNormalsTexture or _LastCameraDepthTexture depending on whether you want the regular depth buffer (Z buffer), depth+normals buffer or depth as rendered to before transparents (formose distortion effects in previous versions).
/// * Fetch the depth! Using either SAMPLE_DEPTH_TEXTURE or SAMPLE_DEPTH_TEXTURE_PROJ macro. This will fetch "raw" (i.e non-linear) depth from the depth texture. You'll then want to linearize it with Linear01Depth or LinearEyeDepth functions.
/// </remarks>
[ExecuteInEditMode]
public sealed class SetCameraDepthMode : MonoBehaviour
{
    /// <summary>
    /// The camera on which to set the depth texture mode
    /// </summary>
    [Tooltip("The camera on which to set the depth texture mode")]
    public new Camera camera;

    /// <summary>
    /// The depth texture mode to set on the camera
    /// </summary>
    [Tooltip("The depth texture mode to set on the camera")]
    public DepthTextureMode depthTextureMode = DepthTextureMode.Depth;

    /// <summary>
    /// Falls back to this object's camera when none is assigned.
    /// </summary>
    private void Start() {
        if (camera == null) {
            camera = GetComponent<Camera>();
        }
    }

    /// <summary>
    /// Fills in the camera when the component is added or reset in the editor.
    /// </summary>
    private void Reset() {
        camera = GetComponent<Camera>();
    }

    /// <summary>
    /// The mode is applied only on enable; changes to depthTextureMode while enabled take effect
    /// after re-enabling.
    /// </summary>
    private void OnEnable() {
        if (camera == null) {
            camera = GetComponent<Camera>();
        }
        if (camera != null) {
            camera.depthTextureMode = depthTextureMode;
        }
    }
}
