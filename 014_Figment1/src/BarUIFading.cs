/*
 * Fades this object's CanvasGroup in and out around a countdown, t. Each trigger sets t to
 * holdTime; while t is above zero the group fades toward alpha 1, and otherwise toward 0. Health,
 * max-health, bauble and post-load events reset the countdown. Update also renews it every frame
 * during combat, below full health or while the health bar's max-health animation runs, and zeroes
 * it during pause, cinematics or open inventory. Alpha moves on unscaled time, but t counts down
 * on scaled time.
 */
using ZaldeLix.Utility;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public sealed class BarUIFading : MonoBehaviour
{
    /// <summary>
    /// Number of frames Update skips after the component starts, before any visibility logic runs.
    /// </summary>
    private const int ON_LOAD_WAIT_FRAMES = 8;

    public float holdTime = 6.0f;
    public float fadeDurationToOpaque = 0.65f;
    public float fadeDurationToTransparent = 0.15f;

    [SerializeField, ReadOnly]
    private CanvasGroup canvas = null;

    [SerializeField, ReadOnly]
    private float t;

    private int waitFrames = ON_LOAD_WAIT_FRAMES;

    public void ShowUI()
    {
        SetVisible(holdTime);
    }

    private bool IsLowHealth
    {
        get
        {
            // Counts any health below the maximum as low, not only health near zero.
            return PlayerManager.Health.Health < PlayerManager.Health.maxHealth;
        }
    }

    private bool IsPaused
    {
        get
        {
            return TimeManager.IsPaused;
        }
    }

    private bool InCombat
    {
        get
        {
            return CombatManager.InCombat;
        }
    }

    private bool IsHealthBarAnimating
    {
        get
        {
            return IngameUIManager.BarUIs.healthBar.AnimationState != HealthBarUI.MaxHealthAnimationState.Idle;
        }
    }

    private FadeTarget Target
    {
        get
        {
            // Any remaining countdown above zero means fade in.
            return t > 0 ? FadeTarget.Opaque : FadeTarget.Transparent;
        }
    }

    private float FadeSpeed
    {
        get
        {
            // Converts a duration into alpha per second; for example, 0.65 gives about 1.54.
            return 1 / (Target == FadeTarget.Opaque ? fadeDurationToOpaque : fadeDurationToTransparent);
        }
    }

    void Reset()
    {
        canvas = GetComponent<CanvasGroup>();
    }

    void Start()
    {
        canvas.alpha = 0;

        // Without a player the component disables itself, so the group stays at the alpha of 0
        // just set.
        if (!PlayerManager.PlayerExists)
        {
            enabled = false;
            return;
        }
        else
        {
            SaveManager.OnPostLoad += HandlePostLoad;
            PlayerManager.Health.HealthChanged += HandleHealthEvent;
            PlayerManager.Health.MaxHealthChanged += HandleHealthEvent;
            PlayerManager.Health.BaublesChanged += HandleHealthEvent;
            PlayerManager.Health.BaublesNeededChanged += HandleHealthEvent;
        }
    }

    void HandleHealthEvent(int health)
    {
        SetVisible(holdTime);
    }

    private void HandlePostLoad()
    {
        SetVisible(holdTime);
    }

    void Update()
    {
        if (waitFrames > 0)
        {
            waitFrames--;
            return;
        }

        // A running health-bar animation overrides the cinematic or inventory hide, so the bar can
        // fall through to the branch that keeps it visible.
        if ((
            IngameUIManager.CinematicPlaying ||
            PlayerManager.Inventory.InventoryOpen) &&
            !IsHealthBarAnimating
        )
        {
            SetVisible(0);
        }
        else if (IsPaused)
        {
            SetVisible(0);
        }
        else if (InCombat || IsLowHealth || IsHealthBarAnimating)
        {
            SetVisible(holdTime);
        }

        float targetAlpha = Target == FadeTarget.Opaque ? 1 : 0;
        canvas.alpha = Mathf.MoveTowards(canvas.alpha, targetAlpha, Time.unscaledDeltaTime * FadeSpeed);

        // Scaled time does not advance while the time scale is zero, so a paused game holds t
        // where it is.
        t = Mathf.Clamp(t - Time.deltaTime, 0, float.MaxValue);
    }

    void SetVisible(float time)
    {
        t = time;
    }

    private enum FadeTarget
    {
        Transparent,
        Opaque
    }
}
