using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This is the parent element of all menus.
/// Every menu has children (the parts, like buttons, sub containers, ...), therefore, the need for a component.
/// </summary>
[RequireComponent(typeof(CanvasGroupInterpolatee))]
[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(TInterpolator))]
public sealed class MenuContainer : PingableStateBehaviour
{
	public enum ActivationDirection { None, Forwards, Backwards }

	public List<MenuContainer> coexistableMenus;
	public bool coexisterParent = false;
	public bool saveLastHighlightedButton = true;

	public BehaviourTriggerCollection onActivated;
	public BehaviourTriggerCollection onDeactivated;
	public BehaviourTriggerCollection onChildFocus;
	public BehaviourTriggerCollection onChildUnfocus;
	[SerializeField]
    [ReadOnly]
    MenuComponent deactivationSelected;

	List<GameObject> childMenuComponents;
	public List<GameObject> ChildMenuComponents
	{
		get
		{
			Initialize();
			return childMenuComponents;
		}
		set
		{
			childMenuComponents = value;
		}
	}

	[SerializeField]
	TInterpolator interpolator;
	int target;
	bool state;

	bool initialized = false;
    private SafeAction<MenuContainer, ActivationDirection> requestActivation = new SafeAction<MenuContainer, ActivationDirection>();

    public override bool CanBeInvoked { get { return true; } }

    public event Action<MenuContainer, ActivationDirection> OnRequestActivation
    {
        add { requestActivation.Subscribe(value); }
        remove { requestActivation.Unsubscribe(value); }
    }

    void Initialize()
	{
		if (!initialized)
		{
			// The child list is captured once, including inactive children. Buttons added later
			// are not tracked.
			childMenuComponents =  GetComponentsInChildren<MenuComponent>(true).Select(m => m.gameObject).ToList();
			// The interpolator subscription runs only once, which avoids duplicate handlers when
			// several callers trigger initialization.
			interpolator.OnStateChanged += OnInterpolatorStateChange;
			initialized = true;
		}
	}

	// It's possible that the Initialize() method is called by another container prior the Start() method triggers even it can be activated at this point.
	void Awake()
	{
		Initialize();
	}

	protected override void Start()
	{
		base.Start();

        ActivatableManager.RegisterSender(this);
    }

	/// <summary>
	/// Unity built in.
	/// Shows the transition/interpolation elements in the inspector.
	/// </summary>
	void Reset()
	{
		var canvasGroupInterpolatee = GetComponent<CanvasGroupInterpolatee>();
		var canvasGroup = GetComponent<CanvasGroup>();

		interpolator = GetComponent<TInterpolator>();
		interpolator.interpolateeBehaviours = new MonoBehaviour[] { canvasGroupInterpolatee };
		interpolator.setTAtStart = false;

		interpolator.durationIn = 0.3f;
		interpolator.durationOut = 0.2f;

		canvasGroupInterpolatee.alphaControlsInteraction = true;
	}

	public override void Propagate()
	{
		onActivated.Propagate(this, state);
		onDeactivated.Propagate(this, !state);
	}

	/// <summary>
	/// Activates the menu. The direction helps for better handling of the sequence logging.
	/// </summary>
	/// <param name="direction"></param>
	/// <param name="parentMenu"></param>
	public void Activate(ActivationDirection direction, MenuContainer parentMenu = null)
	{
		if (direction == ActivationDirection.Forwards)
		{
			// A visit is reported only when a menu that was not already showing is opened
			// forwards. Going back, or reopening a visible menu, sends nothing.
			if (!isActiveAndEnabled)
			{
				AnalyticsManager.SendEvent(Analytic.MenuVisit, ("menu_name", (object)Name));
			}
		}

		// Listeners, such as whatever deactivates other menus, are told before this menu turns
		// itself on.
		requestActivation.Invoke(this, direction);
		SetActivation(true);
	}

	/// <summary>
	/// Public method to be used in unity events for a standard behaviour - the menu is opened, no matter what menus were open before.
	/// </summary>
	public void Activate()
	{
		Activate(ActivationDirection.Forwards);
	}

	/// <summary>
	/// Public method to be used in unity events for a standard behaviour - the menu is closed.
	/// </summary>
	public void Deactivate()
	{
		SetActivation(false);
	}

	/// <summary>
	/// Let a container know that a different container active state as change (determined by the menu manager).
	/// </summary>
	/// <param name="activatedMenu"></param>
	public void HandleOtherMenuActivation(MenuContainer activatedMenu)
	{
		Initialize();
		SetActivation(false, activatedMenu);
	}

	/// <summary>
	/// Let's tell the min menu if it's possible for two different menu containers to be open at the same time.
	/// </summary>
	/// <param name="container"></param>
	/// <returns></returns>
	public bool CanCoexistWith(MenuContainer container)
	{
		return coexistableMenus.Contains(container);
	}

	/// <summary>
	/// Sets the activation state of the container.
	/// </summary>
	/// <param name="state"></param>
	/// <param name="activatedMenu"></param>
	public void SetActivation(bool state, MenuContainer activatedMenu = null)
	{
		var canCoexistWith = CanCoexistWith(activatedMenu);

		// Only a coexister parent stays visible when deactivated on behalf of a coexistable menu.
		// Every other container always fades out.
		if(!state && !coexisterParent)
		{
			// Deactivations may only happen if they are off, or if it came from a new one.
			canCoexistWith = false;
		}

		// For example, state false with a coexisting activated menu on a coexister parent gives
		// target 1, so the menu stays shown. Otherwise the target follows state.
		target = canCoexistWith ? 1 : (state ? 1 : 0);

		// The object must be active for the fade and the coroutine to run. It is turned off again
		// only when the fade-out completes.
		gameObject.SetActive(true);

		interpolator.SetTarget(target);

		if (state)
		{
			// The last highlighted child is restored if it can still be used; otherwise the first
			// active child is selected. The saveLastHighlightedButton flag is not consulted.
			if(deactivationSelected != null && deactivationSelected.IsInteractable)
			{
				SetSelection(deactivationSelected.gameObject);
			}
			else
			{
				for (int i = 0; i < ChildMenuComponents.Count; i++)
				{
					if (ChildMenuComponents[i] != null && ChildMenuComponents[i].activeInHierarchy)
					{
						SetSelection(ChildMenuComponents[i]);
						break;
					}
				}
			}
		}

		this.state = state;

		onActivated.Invoke(this, state);
		onDeactivated.Invoke(this, !state);
	}

	private void SetSelection(GameObject selection)
	{
		StartCoroutine(SetSelectionInternal(selection));
	}

	private IEnumerator SetSelectionInternal(GameObject selection)
	{
		// Clearing the selection first, then waiting two frames, makes the new selection raise
		// OnSelect even for the same object, after layouts and fades have started.
		EventSystem.current.SetSelectedGameObject(null);
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		EventSystem.current.SetSelectedGameObject(selection);
	}

	/// <summary>
	/// As the container is only aware of highlights happening to the child components, the menu manager promotes the changed highlight button to this container to let them decide what they should do.
	/// </summary>
	/// <param name="highlighted"></param>
	/// <param name="lastHighlight"></param>
	public void HandleSelectionChanged(MenuComponent highlighted, GameObject lastHighlight)
    {
		Initialize();
		if (isActiveAndEnabled)
		{
			var selectionWasInChild = ChildMenuComponents.Contains(highlighted.gameObject);
			var lastSelectionWasInChild = ChildMenuComponents.Contains(lastHighlight);

			// Only selections inside this menu update the remembered button, so leaving the menu
			// keeps the last one.
			deactivationSelected = selectionWasInChild ? highlighted : deactivationSelected;

			// Focus events fire only when selection crosses the menu boundary, not when moving
			// between two children.
			if(selectionWasInChild != lastSelectionWasInChild)
			{
				if(selectionWasInChild)
				{
					onChildFocus.Invoke(this, true);
				}
				else
				{
					onChildUnfocus.Invoke(this, true);
				}
			}

		}
	}
	private void OnInterpolatorStateChange(TInterpolator changedInterpolator, TInterpolatorState state)
	{
		// The object is deactivated only when the fade-out finished and the target is still
		// hidden, so a reactivation during the fade keeps it alive.
		if (state == TInterpolatorState.BackwardsReached && target == 0)
		{
			gameObject.SetActive(false);
		}
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.Bool:
			case PingParameterType.None:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
				Activate();
				break;
			case PingParameterType.Bool:
				if (parameter.boolParameter)
				{
					Activate();
				}
				else
				{
					Deactivate();
				}
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

    public override void SetState(IReader reader)
	{
		// Only the flag is restored. The visual state is not reapplied here.
		state = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(state);
	}

	public override IIdentifiableStateType StateBehaviourType
	{
		get
		{
			return (IIdentifiableStateType)Mathf.Min(
				(int)onActivated.GetStateType(IIdentifiableStateType.Normal),
				(int)onDeactivated.GetStateType(IIdentifiableStateType.Normal));
		}
    }

    public string Name => gameObject.name;

    public override IEnumerable<IActivationNode> Receivers
    {
        get { return onActivated.Receivers.Concat(onDeactivated.Receivers); }
    }
}
