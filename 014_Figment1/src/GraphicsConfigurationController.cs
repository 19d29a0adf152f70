/*
 * Applies the saved graphics settings from SaveManager.Configuration at Start, then keeps them in
 * step with later changes. Anti-aliasing and brightness react on OnValueChanged. Every other
 * setting reacts on OnValueSaved. Each handler forwards to a public setter that writes a Unity
 * setting. Resolution and full screen are always applied together through Screen.SetResolution.
 * The power saving, graphics quality and brightness handlers do nothing.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.XR;
using UnityEngine.Rendering;
public sealed class GraphicsConfigurationController : MonoBehaviour
{
    private readonly ResolutionWrapper SWITCH_RESOLUTION_UNDOCKED = new ResolutionWrapper(1280, 720, 30);
    private readonly ResolutionWrapper SWITCH_RESOLUTION_DOCKED = new ResolutionWrapper(1920, 1080, 30);
    private readonly ResolutionWrapper XBOXONE_RESOLUTION = new ResolutionWrapper(1920, 1080, 30);
    private readonly int POWER_SAVING_MODE_FPS_CAP = 30;
    private readonly int TVOS_LOW_QUALITY_HEIGHT = 720;
    private readonly int TVOS_HIGH_QUALITY_HEIGHT = 1080;
    private readonly int FIRSTGEN_TVOS_LOW_QUALITY_HEIGHT = 540;
    private readonly int FIRSTGEN_TVOS_HIGH_QUALITY_HEIGHT = 720;
    private FigmentConfiguration configuration;
    /// <summary>
    /// Guards the event subscriptions so each handler is added only once.
    /// </summary>
    private bool initialized;
    private PostProcessLayer postProcessLayer;
    private GameObject glowCamera;
    

    private void Start()
    {
        // Initialize must run first because ApplyStoredValues reads the configuration it fetches.
        Initialize();
        ApplyStoredValues();
    }

    private void Initialize()
    {
        if (!initialized)
        {
            postProcessLayer = GetComponent<PostProcessLayer>();
            configuration = SaveManager.Configuration;
            configuration.AntiAliasing.OnValueChanged += HandleAntiAliasingChange;
            configuration.Brightness.OnValueChanged += HandleBrightnessChange;
            configuration.TextureQuality.OnValueSaved += HandleTextureQualityApplied;
            configuration.FullScreen.OnValueSaved += HandleFullScreenApplied;
            configuration.Vsync.OnValueSaved += HandleVSyncApplied;
            configuration.TargetFrameRate.OnValueSaved += HandleTargetFrameRateApplied;
            configuration.Bloom.OnValueSaved += HandleBloomChange;
            configuration.MaxQueuedFrames.OnValueSaved += HandleMaxQueuedFramesChanged;
            configuration.GraphicsQuality.OnValueSaved += SetGraphicsQuality;
            configuration.PowerSavingMode.OnValueSaved += SetPowerSavingMode;
            configuration.Resolution.OnValueSaved += HandleResolutionApplied;            
            initialized = true;
        }
    }

    private void HandleMaxQueuedFramesChanged(int maxFrames)
    {
        SetMaxQueuedFrames(maxFrames);
    }

    public void ApplyStoredValues()
    {
        // The stored resolution string is parsed by ResolutionWrapper and applied with the stored
        // full-screen flag.
        SetResolution(new ResolutionWrapper((string)configuration.Resolution), configuration.FullScreen);
        SetAntiAliasing(configuration.AntiAliasing);
        SetTextureQuality(configuration.TextureQuality);
        SetVSync(configuration.Vsync);
        // The stored rate is passed as it is. The 0 to -1 mapping is done only in
        // HandleTargetFrameRateApplied.
        SetTargetFrameRate((int)configuration.TargetFrameRate.Value);
        SetBloomActive(configuration.Bloom);
        SetMaxQueuedFrames((int)configuration.MaxQueuedFrames);
        SetGraphicsQuality(configuration.GraphicsQuality);
        SetPowerSavingMode(configuration.PowerSavingMode);   
    }

    private void SetBloomActive(bool value)
    {
        FigmentPostGlow postGlow;
        var volume = CameraManager.MainGlobalPostProcessVolume;
        // Bloom is switched only if the main global post-process volume exists and its profile has
        // FigmentPostGlow settings. Otherwise nothing changes, including the glow camera.
        if(volume != null && volume.profile.TryGetSettings<FigmentPostGlow>(out postGlow))
        {
            postGlow.active = value;
            // Throws if no object named GlowCamera is active when it is first looked up.
            if (glowCamera == null)
            {
                // The found object is cached, so later toggles reuse it even while it is inactive.
                glowCamera = GameObject.Find("GlowCamera");
            }
            glowCamera.SetActive(value);
        }
    }

    public void SetTargetFrameRate(int frameRate)
    {
        Application.targetFrameRate = frameRate;
    }

    public void SetPowerSavingMode(bool value)
    {
        
    }

    public void SetMaxQueuedFrames(int intMaxFrames)
    {
        QualitySettings.maxQueuedFrames = intMaxFrames;
    }

    public void SetVSync(bool active)
    {
        // A vSyncCount of 1 waits for every vertical blank, and 0 turns vsync off.
        QualitySettings.vSyncCount = active ? 1 : 0;
    }

    public void SetResolution(Resolution res, bool fullscreen)
    {
        Screen.SetResolution(res.width, res.height, fullscreen, res.refreshRate);
        ZaldeLix.BedLog.Log(string.Format("Width: {0}, height {1}, refresh rate {2}", res.width, res.height, res.refreshRate));
    }

    public void SetAntiAliasing(bool active)
    {        
        // Without a PostProcessLayer on this object, the anti-aliasing setting is ignored.
        if(postProcessLayer != null)
        {
            if(active)
            {
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
            }
            else
            {
                postProcessLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
            }
        }
    }

    public void SetTextureQuality(FigmentConfiguration.TextureQualityType quality)
    {
        // The enum value becomes the number of top mip levels Unity skips. For example, 0 means
        // full resolution and 1 means half.
        QualitySettings.masterTextureLimit = (int)quality;
    }

    public void SetGraphicsQuality(float level)
    {
        
    }

    private void HandleBrightnessChange(float brightness)
    {
        
    }

    private void HandleBloomChange(bool active)
    {
        SetBloomActive(active);
    }

    private void HandleVSyncApplied(bool active)
    {
        SetVSync(active);
    }

    private void HandleAntiAliasingChange(bool active)
    {
        SetAntiAliasing(active);
    }

    private void HandleFullScreenApplied(bool active)
    {
        // Changing full screen reapplies the stored resolution with the new flag.
        SetResolution(new ResolutionWrapper((string)configuration.Resolution), active);
    }

    private void HandleTextureQualityApplied(FigmentConfiguration.TextureQualityType quality)
    {
        SetTextureQuality(quality);
    }
    
    private void HandleResolutionApplied(string resolution)
    {
        SetResolution(new ResolutionWrapper(resolution), configuration.FullScreen.Value);
    }

   
    private void HandleTargetFrameRateApplied(float frameRate)
    {
        if(frameRate == 0)
        {
            // A value of 0 becomes -1, which Unity treats as the platform's default frame rate.
            frameRate = -1;
        }
        SetTargetFrameRate((int)frameRate);
    }
}
