/*
 * Base component that fades a touch control in and out. Each frame, through Updater.UpdateEvent,
 * it decides whether the control should show: it checks the subclass IsActive, cinematic state,
 * the current context against enabledStates, whether the UI is enabled, and a scene-start delay. A
 * change in visibility, or in the Default/Active/Inactive state, starts an alpha transition along
 * a curve from the current alpha. The result, multiplied by an idle fade-out factor, is written to
 * an ITInterpolatee on the same object. Inventory, pause menu and photo booth events set the
 * context. Subclasses hook in through IsActive, InitializeInternal and UpdateInternal.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;

public class TouchControlEnabler : MonoBehaviour
{
    [EnumFlag]
    public TouchControlContext enabledStates;

    [SerializeField, Range(0, 1)] private float inactiveAlpha = 0.2f;
    [SerializeField, Range(0, 1)] private float defaultAlpha = 0.5f;
    [SerializeField, Range(0, 1)] private float activeAlpha = 0.8f;

    [SerializeField, Range(0, 1)] private float activationAlpha = 0.01f;

    [SerializeField] private ExtendedCurve stateTransitionCurve;
    [SerializeField] private float stateTransitionDuration;

    /// <summary>
    /// Lowest factor the idle fade-out reaches after idleFadeoutTime seconds without input.
    /// </summary>
    [SerializeField, Range(0, 1)] private float idleFadeoutAlpha = 0.15f;
    [SerializeField] private float idleFadeoutTime = 10;
    [SerializeField] private bool showInCinematic;
    [SerializeField] private bool overrideUIEnabled;
    /// <summary>
    /// Seconds after a level fade-in before the control may show.
    /// </summary>
    [SerializeField] private float sceneStartDelay;

    private TouchControlContext currentContext;
    private TouchControlState currentState;

    private TimeValue stateTransitionTimer;
    private bool isInStateTransition;
    private float currentAlpha;
    private float transitionEndAlpha;
    private float transitionStartAlpha;

    private ITInterpolatee alphaInterpolatee;

    private bool initialized;
    private bool isActive;
    private float idleAlphaMultiplier;
    private float idleTime;
    private TimeValue sceneStartDelayTimer;

    protected void Start()
    {
        sceneStartDelayTimer = new TimeValue();

        alphaInterpolatee = GetComponent<ITInterpolatee>();

        // These are event subscriptions rather than a Unity Update method, so they keep being
        // called after the control deactivates its own GameObject at zero alpha; that is what lets
        // it turn itself back on.
        Updater.UpdateEvent += UpdateControl;
        Updater.UpdateEvent += CheckForIdle;

        Initialize();
        // Runs again after a save is loaded, resetting context and state.
        SaveManager.OnPostLoad += Initialize;
        SceneManager.OnLevelFadeIn += OnLevelFadeIn;
    }

    private void Initialize()
    {
        // Without a UI manager nothing is hooked, and context and state keep their previous
        // values.
        if (!IngameUIManager.Exists)
        {
            return;
        }

        if (PlayerManager.PlayerManagerAndPlayerExists)
        {
            PlayerManager.Inventory.InventoryChanged += OnInventoryStateChanged;
        }
        IngameUIManager.PauseMenu.OnActivation += OnPauseMenuActivated;
        if (IngameUIManager.PhotoBooth != null)
        {
            IngameUIManager.PhotoBooth.PhotoBoothActivated += OnPhotoBoothActivated;
        }

        IngameUIManager.OnUIEnabled += OnUIEnabled;

        IngameUIManager.OnUITypeChanged += UITypeChanged;

        // Starts in the Ingame context and Default state; SwitchState then begins a transition
        // toward that state's alpha, or toward 0 if not yet active.
        currentContext = TouchControlContext.Ingame;
        currentState = TouchControlState.Default;
        InitializeInternal();
        SwitchState();
    }

    private void UITypeChanged(IngameUIManager.UIType type)
    {
        if (!IngameUIManager.Exists)
        {
            return;
        }
        IngameUIManager.PauseMenu.OnActivation += OnPauseMenuActivated;
        IngameUIManager.OnUIEnabled += OnUIEnabled;
        if (type == IngameUIManager.UIType.Player)
        {
            IngameUIManager.PhotoBooth.PhotoBoothActivated += OnPhotoBoothActivated;
        }
    }

    private void OnLevelFadeIn()
    {
        sceneStartDelayTimer = TimeValue.Delay(sceneStartDelay);
    }

    public void SetState(TouchControlState state)
    {
        // Setting the same state is ignored, so a running transition is not restarted.
        if (state == currentState)
        {
            return;
        }

        currentState = state;
        SwitchState();
    }

    public void SetActive(bool active)
    {
        isActive = active;
        SwitchState();
    }

    private void SwitchState()
    {
        if (isActive)
        {
            switch (currentState)
            {
                case TouchControlState.Default:
                    transitionEndAlpha = defaultAlpha;
                    break;
                case TouchControlState.Active:
                    transitionEndAlpha = activeAlpha;
                    break;
                case TouchControlState.Inactive:
                    transitionEndAlpha = inactiveAlpha;
                    break;
                default:
                    transitionEndAlpha = defaultAlpha;
                    break;
            }
        }
        else
        {
            // An inactive control fades to 0, and UpdateStateTransition then deactivates its
            // GameObject.
            transitionEndAlpha = 0;
        }

        // The transition starts from the current alpha, so an interruption continues smoothly. For
        // example, if a fade toward 0 is at 0.3 when the control becomes active, it then goes from
        // 0.3 to 0.8.
        transitionStartAlpha = currentAlpha;

        stateTransitionTimer = new TimeValue();
        stateTransitionTimer.Set(Clock.UnscaledTime);
        isInStateTransition = true;
    }

    protected void UpdateControl()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
        {
            // With no player, the control is hidden at once with no fade.
            if (gameObject.activeSelf)
            {
                isActive = false;
                gameObject.SetActive(false);
            }
            return;
        }
        bool shouldBeActive = IsActive() && (!IngameUIManager.CinematicPlaying || showInCinematic) && (enabledStates & currentContext) == currentContext && (IngameUIManager.UIEnabled || overrideUIEnabled) && sceneStartDelayTimer.HasPassed;

        if (isActive != shouldBeActive)
        {
            SetActive(shouldBeActive);
        }

        if (isInStateTransition)
        {
            UpdateStateTransition();
        }

        // The idle factor scales the final alpha. The value is written only when it differs, and
        // it replaces the unscaled value UpdateStateTransition just wrote.
        float alpha = currentAlpha * idleAlphaMultiplier;
        if (!Mathf.Approximately(alphaInterpolatee.T, alpha))
        {
            alphaInterpolatee.T = alpha;
        }

        UpdateInternal();
    }

    private void UpdateStateTransition()
    {
        // Progress in 0..1. For example, with a duration of 0.25 s, 0.1 s in gives 0.4.
        float currentTime = Mathf.Clamp01(stateTransitionTimer.TimeSince / stateTransitionDuration);
        var newAlpha = stateTransitionCurve.Get(transitionStartAlpha, transitionEndAlpha, currentTime);
        alphaInterpolatee.T = newAlpha;
        currentAlpha = newAlpha;

        // Visibility follows alpha: reaching about 0 deactivates the GameObject, and any positive
        // alpha activates it again.
        if (gameObject.activeSelf && currentAlpha <= float.Epsilon)
        {
            gameObject.SetActive(false);
        }
        else if (!gameObject.activeSelf && currentAlpha > float.Epsilon)
        {
            gameObject.SetActive(true);
        }

        if (currentTime >= 1f)
        {
            // After the full duration the transition ends, and currentAlpha keeps the last curve
            // value.
            transitionStartAlpha = transitionEndAlpha;
            isInStateTransition = false;
        }
    }

    private void OnInventoryStateChanged(InventoryUpdateState newState)
    {
        // Other inventory states leave the context unchanged.
        switch (newState)
        {
            case InventoryUpdateState.Opened:
                currentContext = TouchControlContext.Inventory;
                break;
            case InventoryUpdateState.Closed:
                currentContext = TouchControlContext.Ingame;
                break;
        }
    }

    private void OnPauseMenuActivated(bool active)
    {
        if (active)
        {
            currentContext = TouchControlContext.Menu;
        }
        else
        {
            currentContext = TouchControlContext.Ingame;
        }
    }

    private void OnPhotoBoothActivated(bool active)
    {
        if (active)
        {
            currentContext = TouchControlContext.Photobooth;
        }
        else
        {
            currentContext = TouchControlContext.Ingame;
        }
    }

    private void OnUIEnabled(bool enabled)
    {

    }

    private void CheckForIdle()
    {
        // Idle time builds up with scaled frame time and drops to 0 on any non-idle frame. The
        // mapping goes from 1 at zero idle time to idleFadeoutAlpha at idleFadeoutTime.
        idleTime = IsIdle ? idleTime + Time.deltaTime : 0;

        idleAlphaMultiplier = MathUtility.MapToRange(idleTime, 0, idleFadeoutTime, 1, idleFadeoutAlpha);
    }

    private bool IsIdle
    {
        // Idle means no button held, the game not paused, the player existing in state None, and
        // no primary velocity input.
        get => !InputManager.AnyInputButton && !TimeManager.IsPaused && PlayerManager.HasInstance && PlayerManager.State == PlayerState.None && !InputManager.PrimaryVelocityActive;
    }

    protected virtual bool IsActive()
    {
        return true;
    }

    protected virtual void UpdateInternal()
    {

    }

    protected virtual void InitializeInternal()
    {

    }

    private void OnDestroy()
    {
        Updater.UpdateEvent -= UpdateControl;
        Updater.UpdateEvent -= CheckForIdle;
    }
}
