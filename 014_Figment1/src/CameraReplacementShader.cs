using System;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Script allowing replacement of camera shader, and the passing of that shader to other components.
/// </summary>
public sealed class CameraReplacementShader : MonoBehaviour {
    /// <summary>
    /// The shader to replace the current shader with.
    /// </summary>
    public Shader replacementShader;

    /// <summary>
    /// The tag on the shader that we wish to be replaced.
    /// </summary>
    public string replacementTag;

    /// <summary>
    /// Format of created render texture.
    /// </summary>
    /// <remarks>For proper ARGB32 format, use DefaultHDR</remarks>
    public RenderTextureFormat rtfm;

    /// <summary>
    /// The variable name that our render texture will be accessible by globally.
    /// </summary>
    public string globalVariableName = "_GlobalVariable";

    /// <summary>
    /// The resultant render texture to use. Does not need to be assigned. It is assigned on awake and whenever the screen resolution changes.
    /// </summary>
    public RenderTexture rt;

    /// <summary>
    /// OnRTRebuilt is invoked when the created render texture changes due to screen resolution change, or start.
    /// </summary>
    public event Action OnRTRebuilt {
        add => onRTRebuilt.Subscribe(value);
        remove => onRTRebuilt.Unsubscribe(value);
    }

    private SafeAction onRTRebuilt = new SafeAction();

    private Camera cachedCamera;
    private Transform cachedTransform;
    private Vector2 lastResolution;

    /// <summary>
    /// The replacement shader is set and the render texture built in Awake, so OnRTRebuilt
    /// listeners added later in Start already find one.
    /// </summary>
    private void Awake() {
        cachedTransform = GetComponent<Transform>();
        cachedCamera = cachedTransform.GetComponent<Camera>();
        cachedCamera.SetReplacementShader(replacementShader, replacementTag);
        Update();
    }

    private void Start() {}

    private void Update() {
        // Rebuilds only when the screen size differs from the last frame; the first call always
        // builds because lastResolution starts at zero.
        if (Screen.width != lastResolution.x || Screen.height != lastResolution.y) {
            SetupRenderTexture(Screen.width, Screen.height);
        }
        
        lastResolution = new Vector2(Screen.width, Screen.height);
    }

    private void HandleResolutionApplied(ResolutionWrapper res) {
        SetupRenderTexture(res.resolution.width, res.resolution.height);
    }

    private void SetupRenderTexture(int width, int height) {
        // The old texture is released before being replaced so its GPU memory is not kept.
        if(rt != null) { rt.Release(); }
        // A 24-bit depth buffer at the full screen size, in the chosen format.
        rt = new RenderTexture(width, height, 24, rtfm);
        cachedCamera.targetTexture = rt;
        rt.SetGlobalShaderProperty(globalVariableName);
        // Listeners run after the camera target and the global property are both set, so they see
        // the new texture.
        onRTRebuilt.Invoke();
    }

    private void OnPreRender() {
        Camera mainCam = CameraManager.Camera;

        if (mainCam != null) {
            WriteCameraValues(mainCam, cachedCamera);
        }
    }

    private void WriteCameraValues(Camera source, Camera destination) {
        // Only the orthographic size is copied, so this camera frames the same area as the main
        // camera.
        destination.orthographicSize = source.orthographicSize;
    }

    private void OnDestroy() {
        if (rt != null) {
            rt.Release();
        }
    }
}
