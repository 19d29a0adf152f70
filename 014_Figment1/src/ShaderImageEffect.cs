using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Enables a custom graphics blit.
/// </summary>
[ExecuteInEditMode]
public sealed class ShaderImageEffect : MonoBehaviour
{
    [Tooltip("Type/name of the image effect.")]
    public ImageEffectType type;
    [Header("Targets")]
    [Tooltip("The camera to which the command buffer should be added.")]
    public new Camera camera;
    [Tooltip("Material to apply to the screen.")]
    public Material material;
    [Tooltip("Shader to apply to the screen (will only be used if no material is set).")]
    public Shader shader;

    /// <summary>
    /// Is the screen buffer copied to the source?
    /// </summary>
    [Tooltip("If true, copies the screen buffer to the shaders _MainTex. If false, does not.")]
    public bool copySourceToMainTex;
    /// <summary>
    /// The camera event that the image effect should be executed on.
    /// </summary>
    [Tooltip("The camera event that the image effect should be applied on.")]
    [Header("Image Effect Setup")]
    public CameraEvent cameraEvent = CameraEvent.AfterImageEffects;

    CameraEvent currentCameraEvent;
    /// <summary>
    /// The current material.
    /// </summary>
    Material currentMaterial;

    /// <summary>
    /// The command buffer.
    /// </summary>
    CommandBuffer commandBuffer;

    /// <summary>
    /// Values set through SetFloat, given again to each new material copy.
    /// </summary>
    readonly Dictionary<int, float> floats = new Dictionary<int, float>();

    bool isInitialized;

    bool ShouldRun
    {
        // Running depends only on whether a usable material or shader is assigned.
        get
        {
            return CanGetMaterial;
        }
    }

    bool CanGetMaterial
    {
        get
        {
            // A material wins over a shader; the shader is only a fallback when the material or
            // its shader is missing or unsupported.
            return (material != null && material.shader != null && material.shader.isSupported) ||
                (shader != null && shader.isSupported);
        }
    }

    /// <summary>
    /// Called on the first frame update.
    /// </summary>
    void Start()
    {
        // Subscribed in Start and never removed in the code here.
        ScreenManager.OnScreenSizeChanged += HandleScreenSizeChanged;

        CameraManager.Register(this);
    }

    /// <summary>
    /// Called when the component is enabled.
    /// </summary>
    void OnEnable()
    {
        SetRunning(true);
    }

    /// <summary>
    /// Called when the component is disabled.
    /// </summary>
    void OnDisable()
    {
        SetRunning(false);
    }

    void HandleScreenSizeChanged(int widt, int height)
    {
        // The command buffer bakes in Screen.width and Screen.height, so it is rebuilt after a
        // resize by disposing and initializing again.
        if (enabled)
        {
            SetRunning(false);
            SetRunning(true);
        }
    }

    /// <summary>
    /// Initializes the current image effect.
    /// </summary>
    bool Initialize()
    {
        // Idempotent: SetFloat calls this on every use, so a second call must not allocate another
        // material or buffer.
        if (isInitialized)
        {
            return true;
        }

        if (camera == null)
        {
            // Falls back to a Camera on the same GameObject when none is assigned.
            camera = GetComponent<Camera>();

            if (camera == null)
            {
                this.Error("No Camera Found");
                return false;
            }
        }

        if ((material != null) && (material.shader != null) && material.shader.isSupported)
        {
            // Copies the assigned asset so property changes through SetFloat never alter the
            // shared material asset.
            currentMaterial = new Material(material);
        }
        else if ((shader != null) && (shader.isSupported))
        {
            currentMaterial = new Material(shader);
        }
        else
        {
            this.Error("No material/Supported Material and no Shader/Supported Shader.");
            return false;
        }

        // A rebuild after a resize or a toggle keeps the values set at runtime.
        foreach (KeyValuePair<int, float> pair in floats)
        {
            currentMaterial.SetFloat(pair.Key, pair.Value);
        }

        commandBuffer = GetCommandBuffer(currentMaterial);

        isInitialized = true;

        return true;
    }

    /// <summary>
    /// Create and returns a new CommandBuffer for the current material.
    /// </summary>
    CommandBuffer GetCommandBuffer(Material material)
    {
        // With copySourceToMainTex false, source stays None and the material reads no copied
        // screen texture.
        int _ImageEffectTexture = Shader.PropertyToID("_ImageEffectTexture");

        CommandBuffer buffer = new CommandBuffer();
        buffer.name = type.ToString();

        RenderTargetIdentifier source = BuiltinRenderTextureType.None;

        // Copies the camera target to the image effects _ImageEffectTexture
        if (copySourceToMainTex)
        {
            // Sized to the current screen at build time, which is why a resize must rebuild the
            // buffer.
            buffer.GetTemporaryRT(_ImageEffectTexture, Screen.width, Screen.height);
            source = _ImageEffectTexture;
            buffer.Blit(BuiltinRenderTextureType.CameraTarget, source);
        }

        // 'source' is the texture to read from (_ImageEffectTexture if copied).
        // 'BuiltinRenderTextureType.CameraTarget' is the target of the camera.
        // 'material' is the image effect that should be applied onto the current texture
        // with the help of the shader.
        buffer.Blit(source, BuiltinRenderTextureType.CameraTarget, material);

        if (copySourceToMainTex)
        {
            // Released after the final blit so the temporary texture lives only while the buffer
            // executes.
            buffer.ReleaseTemporaryRT(_ImageEffectTexture);
        }

        return buffer;
    }

    void SetRunning(bool run)
    {
        if (run && ShouldRun && Initialize())
        {
            camera.AddCommandBuffer(this.cameraEvent, commandBuffer);
            // Remembered so Dispose removes the buffer from the event it was added to, even if
            // cameraEvent changed since.
            currentCameraEvent = this.cameraEvent;
        }
        else
        {
            // Any failed or stopped run disposes, which also covers being disabled.
            Dispose();
        }
    }

    void Dispose()
    {
        if (!isInitialized)
        {
            return;
        }

        camera.RemoveCommandBuffer(currentCameraEvent, commandBuffer);

        commandBuffer.Dispose();

        if (currentMaterial != null)
        {
            // Destroy is deferred and only valid in play mode; in edit mode the copy must be
            // destroyed immediately.
            if (Application.isPlaying)
            {
                Destroy(currentMaterial);
            }
            else
            {
                DestroyImmediate(currentMaterial);
            }
        }

        // Cleared last so the next Initialize builds a fresh material and command buffer.
        isInitialized = false;
    }

    public void SetFloat(int propertyId, float value)
    {
        // Initializes on demand so values can be set before the effect is enabled; on failure
        // currentMaterial stays as before.
        Initialize();

        if (currentMaterial != null)
        {
            if (currentMaterial.HasProperty(propertyId))
            {
                floats[propertyId] = value;
                currentMaterial.SetFloat(propertyId, value);
            }
            else
            {
                this.Error("Property {0} is not present on {1}", propertyId, currentMaterial.name);
            }
        }
    }

    public float GetFloat(int propertyId)
    {
        // Throws if called before a successful Initialize, since currentMaterial is then null.
        return currentMaterial.GetFloat(propertyId);
    }
}
