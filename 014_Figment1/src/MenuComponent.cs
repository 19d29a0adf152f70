using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using ZaldeLix.Identifiable;
using Figment;

/// <summary>
/// The basic component for every button on the screen.
/// Including: AtomicButton in the left menu or the playback bar
/// Also: Every button that is part of any menu container (i.e., most of them)
/// Provides highlight animation and audible cueing (on confirm and on scroll)
/// </summary>
public class MenuComponent : PingableStateBehaviour, ISelectHandler, IDeselectHandler, IMoveHandler, IPointerEnterHandler
{
	[LocalizationMigration("text")]
	public Localization LOCALIZATION_text;
	[HideInInspector]
	public LocalizationID text;

	[SerializeField]
    [ReadOnly]
	private bool highlighted = false;

	protected enum TextHighlight { Highlighted, Deselected, Disabled }

	public Color HighlightedTextColor = Color.white;
	public Color DeselectedTextColor = new Color(0.8f, 0.8f, 0.8f, 0.85f);
	public Color DisabledColor = new Color(0.8f, 0.8f, 0.8f, 0.35f);

	public RuntimePlatformMask disableForPlatforms;

	[SerializeField]
	private bool disableForDemo = false;
	public bool DisableForDemo
	{
		get
		{
			if (ZaldeLix.Versioning.Version.Metadata.ContainsKey("RetailDemo") && disableForDemo)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Reference to trigger collection (atomic editor extensions). Contains click events (confirm).
	/// </summary>
	public BehaviourTriggerCollection onButtonClickBehaviours;
	/// <summary>
	/// Reference to trigger collection (atomic editor extensions). Contains highlight events (if entered).
	/// </summary>
	public BehaviourTriggerCollection onButtonHoverBehaviours;
	/// <summary>
	/// Reference to trigger collection (atomic editor extensions). Contains deselect events (if leaving).
	/// </summary>
	public BehaviourTriggerCollection onButtonLeaveBehaviours;


	/// <summary>
	/// Additional, direct actions to take. Usually, spawning of menu containers. Behaviour triggers could have done this, too, but the map is more comprehensive - everything related to this button is in one place.
	/// </summary>
	public UnityEvent onButtonClickUnityEvents;

	/// <summary>
	/// Event system compatible implementation of an interactable property (a replacement to what unity's selectable has been suppossed to do).
	/// </summary>
	public virtual bool IsInteractable { 
		get
		{
			if (selectable != null)
			{
				return isInteractable && selectable.IsInteractable();
			}
			return isInteractable;
		}
        set
        {
            // Unity overloads == so a destroyed component compares equal to null; this early
            // return keeps the setter from adding a CanvasGroup to a destroyed object.
            if (gameObject == null)
                return;

            isInteractable = value;
            // Turning off interactable and blocksRaycasts on the CanvasGroup also blocks pointer
            // input to every child, not only to this button.
            CanvasGroup.interactable = value;
            CanvasGroup.blocksRaycasts = value;
        }
	}

	protected virtual bool Highlighted
	{
		get { return highlighted; }
        set
        {
            // Hover, leave and highlight-changed events fire only when the value actually flips.
            // The text colour below is set on every assignment, so repeated calls still refresh
            // it.
            if (value != highlighted)
            {
                highlighted = value;
                isHovering = highlighted;
                
                onButtonHoverBehaviours.Invoke(this, highlighted);
                // Leave behaviours get the inverse flag, so one call drives both collections:
                // entering sends hover true and leave false.
                onButtonLeaveBehaviours.Invoke(this, !highlighted);
                onHightlightChanged.Invoke(this, highlighted);
            }

            var mode = value ? TextHighlight.Highlighted : TextHighlight.Deselected;
			SetTextHighlighted(mode);
		}
	}

	private SafeAction<bool> onRequestAllInteractable = new SafeAction<bool>();
    private SafeAction<MenuComponent, bool> onHightlightChanged = new SafeAction<MenuComponent, bool>();

    public event Action<bool> OnRequestAllInteractable
    {
        add { onRequestAllInteractable.Subscribe(value); }
        remove { onRequestAllInteractable.Unsubscribe(value); }
    }
    public event Action<MenuComponent, bool> OnHighlightChanged
    {
        add { onHightlightChanged.Subscribe(value); }
        remove { onHightlightChanged.Unsubscribe(value); }
    }

    protected void RequestAllInteractable(bool active)
    {
        onRequestAllInteractable.Invoke(active);
    }
    public override void Propagate()
	{
		onButtonClickBehaviours.Propagate(this, wasClicked);
		onButtonHoverBehaviours.Propagate(this, isHovering);
		onButtonLeaveBehaviours.Propagate(this, !isHovering);
	}

	private void Reset()
	{
		// Audio sources are matched by a case-insensitive substring of their child object's name.
		// A clip with no matching child ends up with a null source.
		var controlledAudioSourceClips = GetComponentsInChildren<ControlledAudioSource>();

		if (navigateUpAudio != null)
			navigateUpAudio.audioSource = controlledAudioSourceClips.Where(a => a.name.IndexOf("scrollup", StringComparison.OrdinalIgnoreCase) >= 0).FirstOrDefault();

		if (navigateDownAudio != null)
			navigateDownAudio.audioSource = controlledAudioSourceClips.Where(a => a.name.IndexOf("scrolldown", StringComparison.OrdinalIgnoreCase) >= 0).FirstOrDefault();

		if (selectAudio != null)
			selectAudio.audioSource = controlledAudioSourceClips.Where(a => a.name.IndexOf("select", StringComparison.OrdinalIgnoreCase) >= 0).FirstOrDefault();
	}

	public ControlledAudioSourceClip navigateUpAudio;
	public ControlledAudioSourceClip navigateDownAudio;
	public ControlledAudioSourceClip selectAudio;

	public bool isMuted;
	protected bool wasClicked = false;
	bool isHovering = false;
	public override bool CanBeInvoked { get { return true; } }

			private bool highlightAudioReady;

	/// <summary>
	/// Mutes the button.
	/// </summary>
	public bool IsMuted
	{
		get
		{
			// A button also counts as muted while it is not interactable or while a screen fade
			// runs, so no navigation or confirm sounds play then.
			return isMuted || !IsInteractable || ScreenFadeManager.IsFading;
		}
		set
		{
			isMuted = value;
		}
	}

	/// <summary>
	/// Just a local variable to track the transition from one state to the other.
	/// </summary>
	private bool isInteractable = true;
    private bool? lastInteractableState;

    private CanvasGroup canvasGroup;
	protected CanvasGroup CanvasGroup
	{
		get
		{
			if (canvasGroup == null)
			{
				canvasGroup = GetComponent<CanvasGroup>();
				if (canvasGroup == null)
				{
					canvasGroup = gameObject.AddComponent<CanvasGroup>();
				}
			}
			return canvasGroup;
		}
	}

	protected virtual void Update()
	{
		// Selection only sets a flag, and the sound plays here on the next frame. Nothing plays
		// while the paused UI is shown, but the flag is still cleared, so the cue is dropped
		// rather than delayed.
		if (highlightAudioReady && IngameUIManager.CurrentUIType != IngameUIManager.UIType.Paused)
		{
			if (!IsMuted)
			{
				// OnSelect sets the direction to None, and OnMove on this button records the next
				// one. None, Down and Left all play the down sound.
				switch (lastMoveDirection)
				{
					case MoveDirection.Up:
					case MoveDirection.Right:
						navigateUpAudio.SafePlay();
						break;
					default:
						navigateDownAudio.SafePlay();
						break;
				}
			}

			highlightAudioReady = false;
		}
	}

	private TextMeshProUGUI buttonText;
	protected TextMeshProUGUI ButtonText
	{
		get
		{
			if (buttonText == null)
			{
				buttonText = GetComponentInChildren<TextMeshProUGUI>();
			}
			return buttonText;
		}
	}

	private TextMeshProUGUI[] allDefaultText;
	private Selectable selectable;
	public bool dontChangeButtonText;
	protected virtual void Awake()
	{
		// The search includes inactive children, so a Selectable on a disabled child still takes
		// part in the IsInteractable check.
		selectable = GetComponentInChildren<Selectable>(true);

		allDefaultText = GetComponentsInChildren<TextMeshProUGUI>(true);

		SetButtonText();
		SetTextHighlighted(TextHighlight.Deselected);

		// Hidden buttons deactivate here in Awake and again in Start, so they never register with
		// the language or activation managers.
		if (disableForPlatforms.IsMatch || DisableForDemo)
		{
			gameObject.SetActive(false);
		}
	}

	protected virtual void SetButtonText()
	{
		SetButtonText(LOCALIZATION_text);
	}

	/// <summary>
	/// Easier interactability setter, but more legacy-conform with the "selectable.SetInteractable" method.
	/// </summary>
	/// <param name="interactable"></param>
	public virtual void SetInteractive(bool interactable)
	{
		if(!interactable)
		{
			// Only the first of repeated disables keeps the state that enabling restores;
			// ResetInteractableState clears it to null.
			lastInteractableState ??= isInteractable;
			IsInteractable = false;
		}
		else
		{
			// Enabling restores the state saved before the last disable instead of forcing true.
			ResetInteractableState();
		}
	}

	/// <summary>
	/// Triggers an update check, if the button text is marked to be bold or not. Necessary first for the drop menus, since the glyphs are only done then.
	/// </summary>
	public void RefreshTextHighlight()
	{
		SetTextHighlighted(Highlighted ? TextHighlight.Highlighted : TextHighlight.Deselected);
	}
	protected void SetTextHighlighted(TextHighlight state)
	{
		// The colour can be requested before Awake has collected the texts; until then the call
		// does nothing.
		if (allDefaultText == null)
			return;
		foreach (var textUi in allDefaultText)
		{
			switch (state)
			{
				case TextHighlight.Highlighted:
					textUi.color = HighlightedTextColor;
					break;
				case TextHighlight.Deselected:
					textUi.color = DeselectedTextColor;
					break;
				case TextHighlight.Disabled:
					textUi.color = DisabledColor;
					break;
			}
		}
	}

	private void ResetInteractableState()
	{
		if (lastInteractableState.HasValue)
		{
			IsInteractable = (bool)lastInteractableState;
			lastInteractableState = null;
		}
	}

	public virtual void SetButtonText(Localization term)
	{
        if(dontChangeButtonText)
        {
            return;
        }

		string content = LocalizationManager.Get((string)term);
		// An empty or missing translation leaves both the label and the stored term unchanged.
		if (!string.IsNullOrEmpty(content))
		{
			SetButtonTextInternal(content);
			LOCALIZATION_text = term;
		}
	}
	public virtual void SetButtonTextInternal(string text)
	{
		if (ButtonText != null)
		{
			ButtonText.SetText(text);
		}

		// Some buttons' prefabs may not have a highlight flag prior knowing the text, so called for an additional check.
		RefreshTextHighlight();

    }

    /// <summary>
    /// Public method for OnClick unity events (i.e., different types of mouse and touch controls)
    /// </summary>
    public virtual void OnButtonClick()
	{
		if (IsInteractable)
		{
			wasClicked = true;
			onButtonClickBehaviours.Invoke(this, true);
			onButtonClickUnityEvents.Invoke();
			// The sound plays last, after the click behaviours and UnityEvents have run.
			selectAudio.SafePlay();
		}
	}

	MoveDirection lastMoveDirection;
	public void OnMove(AxisEventData eventData)
	{
		lastMoveDirection = eventData.moveDir;

		Vector2 axis = eventData.moveVector;
		if (OnMove(axis))
		{
			eventData.Use();
		}
	}

	protected virtual bool OnMove(Vector2 axis)
	{
		return false;
	}

	/// <summary>
	/// Unity Built-In
	/// Called on selection changes.
	/// Only works if the menu uses the standalone input module.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnSelect(BaseEventData eventData)
	{
        // A null event data means the selection was set from code, so no highlight sound is
        // queued.
        var noAudio = eventData == null;

		// A button that is not interactable never keeps the highlight, even when the event system
		// selects it.
		if (!IsInteractable)
		{
			Highlighted = false;
			return;
		}

		lastMoveDirection = MoveDirection.None;

		// The sound is queued only on a change from unhighlighted, so selecting an already
		// highlighted button stays silent.
		if (!Highlighted && !noAudio)
		{
			highlightAudioReady = true;
		}

		Highlighted = true;
	}

	/// <summary>
	/// Unity Built-In
	/// Same as on select.
	/// Only works if the menu uses the standalone input module.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	public void OnDeselect(BaseEventData eventData)
	{
		Highlighted = false;
	}

	/// <summary>
	/// For internal usage.
	/// </summary>
	protected virtual void OnDisable()
	{
		Highlighted = false;
	}

	protected override void Start()
	{
		if (disableForPlatforms.IsMatch || DisableForDemo)
		{
			gameObject.SetActive(false);
			return;
		}

		base.Start();
		LocalizationManager.OnLanguageChanged += HandleLanguageChanged;

        ActivatableManager.RegisterSender(this);
    }

	protected virtual void HandleLanguageChanged()
	{
		SetButtonText();
	}

	/// <summary>
	/// Used by the activatable manager and during the font size update.
	/// </summary>
	protected virtual void OnActivate()
	{
		SetButtonText();
	}

	private void OnEnable()
	{
		StartCoroutine(Enabler());
	}
	private IEnumerator Enabler()
	{
		// Waiting until the end of the frame lets the hierarchy settle. A button deactivated again
		// in that same frame skips the text refresh.
		yield return new WaitForEndOfFrame();

		if(gameObject.activeInHierarchy)
		{
			OnActivate();
		}
	}

	public override IEnumerable<IActivationNode> Receivers
	{
		get
		{
			return onButtonClickBehaviours.Receivers.Concat(onButtonHoverBehaviours.Receivers.Concat(onButtonLeaveBehaviours.Receivers));
		}
	}

	public override IIdentifiableStateType StateBehaviourType
	{
		get
		{
			// The most restrictive state type of the three collections wins, because the numeric
			// minimum is taken.
			return (IIdentifiableStateType)Mathf.Min(
				(int)onButtonClickBehaviours.GetStateType(IIdentifiableStateType.Normal),
			(int)onButtonHoverBehaviours.GetStateType(IIdentifiableStateType.Normal),
			(int)onButtonLeaveBehaviours.GetStateType(IIdentifiableStateType.Normal));
		}
	}

    public override void SetState(IReader reader)
	{
		// The read order must match GetState: wasClicked first, then isHovering.
		BooleanReader booleanReader = new BooleanReader(reader);
		wasClicked = booleanReader.Read();
		isHovering = booleanReader.Read();
	}

	public override void GetState(IWriter writer)
	{
		BooleanWriter booleanWriter = new BooleanWriter(writer);
		booleanWriter.Write(wasClicked);
		booleanWriter.Write(isHovering);
		// The writer is closed after both flags are written, so the packed booleans reach the
		// underlying writer.
		booleanWriter.Close();
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.Bool:
			case PingParameterType.BoolExtra1:
				IsMuted = parameter.boolParameter;
				break;
			case PingParameterType.BoolExtra2:
				IsInteractable = parameter.boolParameterExtra2;
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.Bool:
			case PingParameterType.BoolExtra1:
			case PingParameterType.BoolExtra2:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
		// Pointer hover moves the event-system selection, so mouse and keyboard share one
		// highlight path. This assumes a Selectable child exists.
		selectable.Select();
    }
}
