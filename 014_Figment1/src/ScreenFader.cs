/*
 * Fades a full-screen image between visible and black by moving t from 0 (visible) to 1 (black)
 * and mapping it through an interpolation to the image's alpha. FadeOut and FadeIn pick per-call
 * settings, then SetTarget stores the target and callback and adds an audio snapshot. Update
 * advances t each frame until TargetReached removes that snapshot, restores the inspector settings
 * and runs the callback. A non-instant fade in first snaps to black and waits a few frames before
 * fading back.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ZaldeLix.Audio;

public sealed class ScreenFader : MonoBehaviour
{
    /// <summary>
    /// Number of frames a non-instant FadeIn holds at black before t starts moving back to 0.
    /// </summary>
    private const int LAG_WAIT_FRAMES = 3;

    [FormerlySerializedAs("currentSettings")]
    public Settings settings;

    public RawImage image;

    /// <summary>
    /// The inspector settings; SetSettings falls back to them for a null argument and TargetReached
    /// restores them after each fade.
    /// </summary>
    private Settings originalSettings;

    // Handling
    private bool isFading;

    private float t;

    private float targetT;

    /// <summary>
    /// Completion handler for the current fade; a new SetTarget before completion replaces it, so
    /// the earlier handler is never called.
    /// </summary>
    private System.Action callback { get; set; }

    //State
    private int waitFrames;
    /// <summary>
    /// Called once when waitFrames counts down to zero; only FadeIn sets it.
    /// </summary>
    private System.Action fadeWaitCallback;

    public float T { get { return this.t; } }

    private float Speed
    {
        get
        {
            // Reciprocal of the duration for the current direction, so a fadeOutDuration of 2
            // gives 0.5; a target above 0 means fading towards black. A duration of 0 gives
            // positive infinity.
            if (targetT > 0)
            {
                return 1 / settings.fadeOutDuration;
            }
            else
            {
                return 1 / settings.fadeInDuration;
            }
        }
    }

    private ZaldeLix.Utility.Interpolation Interpolation
    {
        get
        {
            if (targetT > 0)
            {
                return settings.fadeOutInterpolation;
            }
            else
            {
                return settings.fadeInInterpolation;
            }
        }
    }

    public bool IsFading
    {
        get
        {
            return isFading;
        }
    }

    public float TargetT
    {
        get
        {
            return targetT;
        }
    }

    // ======================================================================
    // PUBLIC
    // ======================================================================

    private void Awake()
    {
        EnsureComponents();

        originalSettings = settings;

        callback = null;
        targetT = 0;
        t = targetT;
        isFading = false;

        UpdateOpacity();
    }

    private void OnValidate()
    {
        settings.Validate();
    }

    // ======================================================================
    // INTERNAL
    // ======================================================================

    private void EnsureComponents()
    {
        image = image != null ? image : GetComponent<RawImage>();
    }

    private void Update()
    {
        // Continue fade already in progress
        if (isFading)
        {
            UpdateT();
            UpdateOpacity();
        }
        else if (waitFrames > 0)
        {
            // The countdown only advances on frames where no fade is in progress.
            waitFrames--;

            if (waitFrames == 0 && fadeWaitCallback != null)
            {
                fadeWaitCallback();
            }
        }
    }

    #region FADING

    /// <summary>
    /// Start fade
    /// </summary>
    public void FadeOut(System.Action callback = null, bool instant = false)
    {
        FadeOut(image.color, callback, instant);
    }

    public void FadeOut(Settings settings, System.Action callback = null, bool instant = false)
    {
        FadeOut(image.color, callback, instant, settings);
    }

    public void FadeOut(Color targetColor, System.Action callback = null, bool instant = false, Settings settings = null)
    {
        SetSettings(settings);
        // Only the colour's RGB changes; the current alpha is kept so the fade continues from the
        // present opacity.
        targetColor.a = image.color.a;
        image.color = targetColor;
        SetTarget(1f, callback, instant);
    }

    /// <summary>
    /// Jumps to black, then fades back to visible
    /// </summary>
    public void FadeIn(Settings settings, System.Action callback = null, bool instant = false)
    {
        SetSettings(settings);
        FadeIn(callback, instant);
    }

    public void FadeIn(System.Action callback = null, bool instant = false)
    {
        // Jumps straight to full black before fading back, whatever the screen showed before.
        SetOpacity(1f);

        if (instant)
        {
            SetTarget(0f, callback, instant);
        }
        else
        {
            // t is held at black and isFading is cleared, so Update only counts down the wait
            // frames before the fade in starts.
            t = 1f;
            isFading = false;
            waitFrames = LAG_WAIT_FRAMES;
            fadeWaitCallback = () => SetTarget(0f, callback, instant);
        }
    }

    #endregion

    // ======================================================================
    // INTERNAL
    // ======================================================================


    private void SetTarget(float target, System.Action callback, bool instant)
    {
        targetT = target;
        this.callback = callback;

        // A target of 1 is a fade out, anything else uses the fade-in snapshot; TargetReached
        // removes the snapshot picked by the same rule.
        AudioMixerSnapshotState snapshot = target == 1f ? settings.fadeOutAudioSnapshot : settings.fadeInAudioSnapshot;
        if (DeprecatedAudioManager.HasInstance && snapshot != null)
        {
            DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(snapshot);
        }

        if (instant)
        {
            t = targetT;
            UpdateOpacity();
            isFading = false;

            // Callback
            TargetReached();
        }
        else
        {
            isFading = true;
            // The loading indicator follows the fade towards targetT only when showLoadingText is
            // set; otherwise it is sent towards 0.
            PersistentUIManager.LoadingIndicator.DoFade(settings.showLoadingText ? targetT : 0f);
        }
    }

    private void UpdateT()
    {
        // Completion is seen one Update after t reaches the target, because the step below runs
        // first and this check only passes on the next frame.
        if (t == targetT)
        {
            isFading = false;

            // Callback
            TargetReached();
        }
        else
        {
            // Uses unscaled time, so fades keep running while the game's time scale is 0.
            t = ZaldeLix.Utility.MathUtility.MoveTowards(t, targetT, Speed, Time.unscaledDeltaTime);
        }
    }

    private void UpdateOpacity()
    {
        SetOpacity(ZaldeLix.Utility.Interpolate.Get(t, Interpolation));
    }

    private void SetOpacity(float opacity)
    {
        Color color = image.color;
        color.a = opacity;
        image.color = color;

        // An alpha of 0 also disables the image, so a fully visible screen draws nothing.
        image.enabled = opacity > 0;
    }

    private void SetSettings(Settings newSettings)
    {
        settings = newSettings ?? originalSettings;
    }

    private void TargetReached()
    {
        AudioMixerSnapshotState snapshot = targetT == 1f ? settings.fadeOutAudioSnapshot : settings.fadeInAudioSnapshot;
        if (DeprecatedAudioManager.HasInstance && snapshot != null)
        {
            DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(snapshot);
        }

        settings = originalSettings;
        if (callback != null)
        {
            System.Action callbackInvoked = callback;
            // Cleared before the call so a callback that starts another fade can store its own
            // callback without this line erasing it.
            callback = null;
            callbackInvoked();
        }
    }

    [System.Serializable]
    public class Settings
    {
        [Tooltip("Duration in seconds, when fading from completely visible to black.")]
        public float fadeOutDuration = 1f;

        [Tooltip("Interpolation used when fading from visible to black.")]
        public ZaldeLix.Utility.Interpolation fadeOutInterpolation;

        [Tooltip("Snapshot to fade towards on fadeOut")]
        public AudioMixerSnapshotState fadeOutAudioSnapshot;

        [Tooltip("Duration in seconds, when fading from black to completely visible.")]
        public float fadeInDuration = 2.6f;

        [Tooltip("Interpolation used when fading from black to visible.")]
        public ZaldeLix.Utility.Interpolation fadeInInterpolation;

        [Tooltip("Snapshot to fade towards on fadeOut")]
        public AudioMixerSnapshotState fadeInAudioSnapshot;

        [FormerlySerializedAs("showLoadingImage")]
        [Tooltip("Show a loading text during fading")]
        public bool showLoadingText = false;

        public void Validate()
        {
            // Durations are clamped to zero or more whenever the component is edited in the
            // inspector.
            fadeOutDuration = ZaldeLix.Utility.MathUtility.ClampPositiveOrZero(fadeOutDuration);
            fadeInDuration = ZaldeLix.Utility.MathUtility.ClampPositiveOrZero(fadeInDuration);
        }
    }
}
