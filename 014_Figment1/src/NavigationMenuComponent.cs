/*
 * A menu button tied to one menu input action (back, revert, apply, select, close, or any input).
 * It shows or hides itself on the manager's navigation events, and when clicked or when its action
 * fires it sends its navigation type back to the manager. Visibility goes through SetActive, which
 * also syncs the canvas group, the button and a pooled button-hint icon, and fades through an
 * interpolator when one is set. By default it polls input only while highlighted, skipping one
 * frame after being shown or made interactive. It also keeps its button's up, left and right
 * navigation pointing at the current container's last usable item and at its neighbours.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using InControl;
using LinqExtensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Navigation = UnityEngine.UI.Navigation;

/// <summary>
///     Component to which functions to handle navigation components are related. Works together with <code>
///     MenuManager</code> and <code>MenuContainer</code>.
///     Name is somewhat inappropriate.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class NavigationMenuComponent : MenuComponent
{
    /// <summary>
    /// Awake shows or hides the component according to this flag.
    /// </summary>
    public bool activeOnAwake;
    [FormerlySerializedAs("ignorePopups")]
    public bool ignoreInteractableChange;
    public bool onlyListenIfHighlighted = true;
    /// <summary>
    /// When false, clicks send no request, and only Any events change visibility.
    /// </summary>
    public bool defaultNavigationBehaviour = true;
    public bool showButtonHints = true;
    /// <summary>
    /// The selection is moved here when this component is hidden while selected.
    /// </summary>
    public GameObject setSelection;
    public Transform buttonHintParent;
    public TInterpolator interpolator;
    public Navigation navigationType = Navigation.Any;
    /// <summary>
    /// False blocks showing but not hiding.
    /// </summary>
    public bool allowActivation = true;
    public Selectable leftNavigation;
    public Selectable rightNavigation;
    /// <summary>
    /// Child containers of these objects are tracked; the last one activated forwards supplies the
    /// Up navigation target.
    /// </summary>
    public GameObject[] containerNavigationTargets = new GameObject[0];

    private SafeAction<Navigation> requestNavigationAction
        = new SafeAction<Navigation>();

    private Button button;
    /// <summary>
    /// Set when the component is shown or made interactive, so Update skips exactly one input check
    /// afterwards.
    /// </summary>
    private bool waitFrame;
    private GameObject lastHint;

    private MenuContainer currentContainer;

    public event global::System.Action<Navigation> OnRequestNavigationAction
    {
        add => requestNavigationAction.Subscribe(value);
        remove => requestNavigationAction.Unsubscribe(value);
    }

    private void SetButtonHint()
    {
        // The previous pooled hint is freed before a new one is requested for this action and the
        // current input type. If none is found, for example for Any, which has no action, the hint
        // parent is hidden.
        if (!showButtonHints || buttonHintParent == null)
        {
            return;
        }

        if (lastHint != null)
        {
            PoolManager.Free(lastHint);
            lastHint = null;
        }

        var hint = ButtonHintUtility.GetButtonHint(Action, InputManager.LastBindingSourceType,
            ButtonHintUtility.PlaceHolderStrategy.Null);
        if (hint != null)
        {
            hint.transform.SetParent(buttonHintParent, false);
            lastHint = hint;
        }

        buttonHintParent.gameObject.SetActive(hint != null);
    }

    private PlayerActionSet ActionSet => InputManager.MenuAction;

    private PlayerAction Action
    {
        get
        {
            // Any and None map to no action and return null.
            switch (navigationType)
            {
                case Navigation.Back:
                    return InputManager.MenuAction.Back;
                case Navigation.Revert:
                    return InputManager.MenuAction.Revert;
                case Navigation.Apply:
                    return InputManager.MenuAction.Apply;
                case Navigation.Select:
                    return InputManager.MenuAction.Select;
                case Navigation.Close:
                    return InputManager.MenuAction.Close;
                default:
                    return null;
            }
        }
    }

    public override bool IsInteractable
    {
        get => base.IsInteractable;
        set
        {
            // Raycasts, canvas-group interaction and the optional Button all follow the same flag.
            base.IsInteractable = value;
            CanvasGroup.blocksRaycasts = value;
            CanvasGroup.interactable = value;
            if (button != null)
            {
                button.interactable = value;
            }
        }
    }

    protected override bool Highlighted
    {
        get => base.Highlighted;
        set
        {
            // Each highlight change refreshes the navigation targets.
            base.Highlighted = value;
            UpdateNavigationTargets();
        }
    }

    protected override void Start()
    {
        base.Start();
        // The hint is rebuilt on every change of input type, such as from keyboard to gamepad.
        InputManager.BindingSourceTypeChanged += a => SetButtonHint();
        foreach (var container in containerNavigationTargets.SelectMany(g => g.GetComponentsInChildren<MenuContainer>(true)))
        {
            container.OnRequestActivation += HandleMenuContainerAction;
        }
    }

    private void HandleMenuContainerAction(MenuContainer container, MenuContainer.ActivationDirection direction)
    {
        // Backward activations leave the tracked container unchanged.
        if (direction == MenuContainer.ActivationDirection.Forwards)
        {
            currentContainer = container;
        }
    }

    public void SetNavigationTarget(NavigationDirection direction, Selectable selectable)
    {
        // Navigation is a struct, so a copy is edited and assigned back; this relies on the Button
        // fetched in Awake.
        var tempNavigation = button.navigation;
        switch (direction)
        {
            case NavigationDirection.Left:
                tempNavigation.selectOnLeft = selectable;
                break;
            case NavigationDirection.Right:
                tempNavigation.selectOnRight = selectable;
                break;
            case NavigationDirection.Up:
                tempNavigation.selectOnUp = selectable;
                break;
            case NavigationDirection.Down:
                tempNavigation.selectOnDown = selectable;
                break;
        }

        button.navigation = tempNavigation;
    }

    public override void OnButtonClick()
    {
        base.OnButtonClick();

        // With default behaviour off, a click does only the base behaviour.
        if (defaultNavigationBehaviour)
        {
            requestNavigationAction.Invoke(navigationType);
        }
    }


    public override void SetInteractive(bool interactable)
    {
        // The one-frame skip and the target refresh happen even when the change is ignored below.
        waitFrame = true;
        UpdateNavigationTargets();
        if (ignoreInteractableChange && !interactable)
        {
            return;
        }

        base.SetInteractive(interactable);
    }

    protected override void Awake()
    {
        base.Awake();
        button = GetComponent<Button>();
        // Shows or hides the component according to activeOnAwake as soon as it wakes.
        SetActive(activeOnAwake);
    }

    /// <summary>
    ///     Called by pinged or <code>MenuContainer</code>
    /// </summary>
    public void SetActive(bool active, bool instant = false)
    {
        // The targets are refreshed even when the activation is refused.
        UpdateNavigationTargets();
        if (!allowActivation && active)
        {
            return;
        }

        var current = EventSystem.current;
        // When an interactable, selected component is hidden, the selection moves to setSelection
        // first.
        if (current != null && IsInteractable && !active && setSelection != null &&
            current.currentSelectedGameObject == gameObject)
        {
            current.SetSelectedGameObject(setSelection);
        }

        if (active)
        {
            SetButtonHint();
        }

        IsInteractable = active;
        waitFrame = active;
        if (interpolator != null)
        {
            // An instant change snaps the interpolator and the GameObject together. An animated
            // show activates the object before fading in; an animated hide does not deactivate it
            // here.
            if (instant)
            {
                interpolator.SetT(active ? 1 : 0);
                gameObject.SetActive(active);
            }
            else
            {
                if (active)
                {
                    gameObject.SetActive(true);
                }

                interpolator.SetTarget(active ? 1 : 0);
            }
        }
        else
        {
            gameObject.SetActive(active);
        }
    }

    private void SetActivationOverride(bool active)
    {
        // A ping override stores the permission and then applies it, so false hides the component
        // and keeps it hidden.
        allowActivation = active;
        SetActive(active);
    }

    public virtual void HandleNavigationEvent(Navigation type, bool active)
    {
        // Example: (Apply, true) shows Apply buttons that use default behaviour, while Any matches
        // every component, whatever its settings.
        if (((defaultNavigationBehaviour && type == navigationType) || type == Navigation.Any) )
        {
            SetActive(active);
        }
    }

    protected override void Update()
    {
        base.Update();
        // With the default settings, an unhighlighted component reads no input.
        if (onlyListenIfHighlighted && !Highlighted)
        {
            return;
        }

        if (waitFrame)
        {
            waitFrame = false;
        }
        else if (IsInteractable)
        {
            if (Highlighted)
            {
                UpdateNavigationTargets();
            }

            if (CheckInput())
            {
                OnButtonClick();
            }
        }
    }

    private bool CheckInput()
    {
        // Any returns the manager-wide any-button flag; the other types need a pressed action, and
        // None never fires.
        if (navigationType == Navigation.Any)
        {
            return InputManager.AnyInputButton;
        }

        return Action != null && Action.WasPressed;
    }

    private void UpdateNavigationTargets()
    {
        // Scans the container's items from the end, so the last one that is non-null, active and
        // interactable becomes the Up target. If none qualifies, Up is left unchanged.
        if (currentContainer != null)
        {
            var options = currentContainer.ChildMenuComponents;
            for (var i = options.Count - 1; i >= 0; i--)
            {
                if (options[i] == null)
                {
                    continue;
                }

                if (!options[i].activeSelf)
                {
                    continue;
                }

                var selectable = options[i].GetComponent<Selectable>();
                if (!selectable.interactable)
                {
                    continue;
                }

                SetNavigationTarget(NavigationDirection.Up, selectable);
                break;
            }
        }

        if (rightNavigation != null)
        {
            // A neighbour that is not interactable clears that direction to null instead of
            // leaving an old target.
            SetNavigationTarget(NavigationDirection.Right, rightNavigation.interactable ? rightNavigation : null);
        }

        if (leftNavigation != null)
        {
            SetNavigationTarget(NavigationDirection.Left, leftNavigation.interactable ? leftNavigation : null);
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // A bool ping sets IsMuted, and BoolExtra1 overrides whether showing is allowed.
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                IsMuted = parameter.boolParameter;
                break;
            case PingParameterType.BoolExtra1:
                SetActivationOverride(parameter.boolParameterExtra1);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only the two bool types reach the base ping; other types are logged.
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
            case PingParameterType.BoolExtra1:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public enum Navigation
    {
        Back,
        Revert,
        Apply,
        Any,
        Select,
        None,
        Close
    }

    public enum NavigationDirection
    {
        Left,
        Right,
        Up,
        Down
    }
}
