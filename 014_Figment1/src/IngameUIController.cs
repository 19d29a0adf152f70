/*
 * CollectibleUI is one panel that shows a collectible's sprite, title and description, drives an
 * interpolator toward 1 or 0, fires activation and deactivation triggers on each change and hides
 * itself once hideTime passes. CollectibleUIController owns a small and a large panel: each newly
 * added collectible pops up the small one, while ShowLargeUI swaps between the menu and game input
 * sets and shows the large one until Select or Back is pressed. Both panels save their visibility,
 * remaining time and interpolator state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using InControl;
using System.Collections.Generic;
using ZaldeLix.State;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using LinqExtensions;

public sealed class CollectibleUI : ErrorLessStateBehaviour, IActivationNode
{
    [Tooltip("Interpolator which is one after activation and zero after deactivation")]
    public TInterpolator interpolator;
    [Tooltip("Holds the button icon for returning")]
    public Transform buttonHintHolder;
    [Tooltip("Image of the collectible")]
    public Image image;
    [Tooltip("Label for the description of the collectible")]
    public TextMeshProUGUI description;
    [Tooltip("Label for the title of the collectible")]
    public TextMeshProUGUI title;
    [Tooltip("Duration in seconds the collectible UI should be activated")]
	public float ingameStayDuration = 10f;

    [Tooltip("Targets to invoke when the collectible becomes active")]
    public BehaviourTriggerCollection onActivation;
    [Tooltip("Targets to invoke when the collectible becomes inactive")]
    public BehaviourTriggerCollection onDeactivation;

    /// <summary>
    /// The Time.time at which Update hides the panel; set to 0 when hidden.
    /// </summary>
    private float hideTime;
    private bool isVisible;
    private GameObject lastHint;
    private SafeAction<bool> onVisibilityStateChanged = new SafeAction<bool>();

    public event System.Action<bool> OnVisibilityStateChanged
    {
        add => onVisibilityStateChanged.Subscribe(value);
        remove => onVisibilityStateChanged.Unsubscribe(value);
    }

    public override IIdentifiableStateType StateBehaviourType => UIMap.StateType.Other;

    public IEnumerable<IActivationNode> Receivers => onActivation.Receivers.Concat(onDeactivation.Receivers);
    public Vector3 Position => transform.position;

    public bool IsVisible
    {
        get
        {
            return isVisible;
        }

        set
        {
            // Acts only on real changes, so the triggers and event fire once per transition.
            if (isVisible != value)
            {
                isVisible = value;
                onActivation.Invoke(this, isVisible);
                onDeactivation.Invoke(this, !isVisible);
                interpolator.SetTarget(isVisible ? 1 : 0);
                if (isVisible)
                {
                    SetButtonHint();
                }

                onVisibilityStateChanged.Invoke(isVisible);
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        InputManager.InputDeviceChanged += HandleInputDeviceChanged;
        ActivatableManager.RegisterSender(this);
    }

    private void HandleInputDeviceChanged(InputDevice device)
    {
        // Replaces the shown button hint so it matches the newly used device.
        if (isVisible)
            SetButtonHint();
    }

    private void SetButtonHint()
    {
        if (IngameUIManager.CurrentUIType == IngameUIManager.UIType.None)
        {
            return;
        }

        if (buttonHintHolder == null)
            return;

        // The previous hint goes back to the pool before a new one is taken, so hints don't pile
        // up under the holder.
        if (lastHint != null)
            PoolManager.Free(lastHint);

        var hint = ButtonHintUtility.GetButtonHint(InputManager.MenuAction.Back);

        if (hint != null)
        {
            hint.transform.SetParent(buttonHintHolder, false);
            lastHint = hint;
        }

        // The holder is hidden when no hint is available for the Back action.
        buttonHintHolder.gameObject.SetActive(hint != null);
    }

    private void Update()
    {
        if (IsVisible && Time.time >= hideTime)
            IsVisible = false;
    }

    public void SetVisible(bool visible = true, Collectible collectible = null)
    {
        if (collectible != null)//dont reset when not found and state loading
        {
            image.sprite = collectible.sprite;
            if (description != null)
            {
                description.text = LocalizationManager.Get(collectible.LOCALIZATION_description);
            }
            if (title != null)
            {
                title.text = LocalizationManager.Get(collectible.LOCALIZATION_title);
            }
        }

        // E.g. Time.time 30 with a stay of 10 hides the panel at 40; this timeout applies to the
        // large panel too.
        hideTime = visible ? Time.time + ingameStayDuration : 0f;
        IsVisible = visible;
    }

    #region State
    public override void SetState(IReader reader)
    {
        // Sets the field directly, bypassing the setter, so loading fires no triggers or events.
        isVisible = reader.ReadBoolean();
        // The remaining time is stored relative to the clock; e.g. 5 seconds saved and loaded at
        // time 100 gives hideTime 105.
        hideTime = Time.time + reader.ReadSingle();
        interpolator.SetState(reader);
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(isVisible);
        // A hidden panel with hideTime 0 writes a negative value, which reads back as a time
        // already past.
        writer.Write(hideTime - Time.time);
        interpolator.GetState(writer);
    }
    #endregion

    public void Propagate()
    {
        onActivation.Propagate(this, IsVisible);
        onDeactivation.Propagate(this, !IsVisible);
    }
}

public sealed class CollectibleUIController : ErrorLessStateBehaviour
{
    [SerializeField] private CollectibleUI small;
    [SerializeField] private CollectibleUI large;

    public CollectibleUI Small => small;
    public CollectibleUI Large => large;

    public void ShowLargeUI(bool active)
        => ShowLargeUI(active, null);

    public void ShowLargeUI(bool active, Collectible collectible)
    {
        // True selects the menu set and false the game set; whatever set is current is deactivated
        // first.
        var newSetToActivate = active ? InputManager.MenuInputSet : InputManager.GameInputSet;
        InputManager.DeactivateInputSet(InputManager.InputSet);
        InputManager.ActivateInputSet(newSetToActivate);
        // With a null collectible, the large panel keeps its previous contents.
        Large.SetVisible(active, collectible);
    }

    protected override void Start()
    {
        base.Start();
        SubscribeEvents();
    }

    private void Update()
    {
        // Select or Back closes the large panel and restores the game input set.
        if (Large.IsVisible &&
           (InputManager.MenuAction.Select.WasPressed || InputManager.MenuAction.Back.WasPressed))
        {
            ShowLargeUI(false);
        }
    }

    private void SubscribeEvents()
    {
        CollectibleManager.OnCollectiblesChanged += CollectiblesChangedHandler;
    }

    private void CollectiblesChangedHandler(Collectible collectible, bool added)
    {
        // Only additions show the small panel; removals are ignored.
        if (added)
        {
            Small.SetVisible(true, collectible);
        }
    }

    public override void SetState(IReader reader)
    {
        // Small is read before large, matching the write order in GetState.
        Small.SetState(reader);
        Large.SetState(reader);
    }

    public override void GetState(IWriter writer)
    {
        Small.GetState(writer);
        Large.GetState(writer);
    }
}
