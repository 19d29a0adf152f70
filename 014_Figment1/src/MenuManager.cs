/*
 * Runs a tree of menu containers and components under one canvas. It gathers the child containers,
 * components, config components and popup raisers once, and SetActive switches the whole menu on
 * or off: it swaps input sets, subscribes to child events, clears the back history and opens the
 * initial container. Child containers report activations to OnMenuActivate, which pushes the
 * container being left onto a history stack that Back pops. Navigation components send requests
 * through HandleNavigationRequest and are shown or hidden through onNavigationEvent, which
 * CheckModifiedValues fires whenever the dirty or differs-from-defaults state of the config
 * components flips. Leaving a screen while settings are dirty first raises a popup, whose answer
 * applies or reverts them before the action is retried.
 */
using System.Collections;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using InControl;
using LinqExtensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
///     Controls a main menu or a game menu.
///     Having different instances of <code>initialMenu</code>, <code>menus</code>, or <code>menus</code> /
///     <code>components</code> parents lets you control the content of a menu.
///     Also holds all functions for components, like <code>Back</code>, <code>SetActive</code>, etc.
///     <code>ingameMenu</code> controls whether the manager acts as an ingame menu or not.
///     Ingame menu normally has a bit different activation procedure and a <code>PauseEffect</code>.
///     Works together with <code>MenuComponent</code> and <code>MenuContainer</code>.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public sealed class MenuManager : PingableStateBehaviour, IManualLocalizationMigrator
{
    /// <summary>
    /// When false, Start opens the menu at once; otherwise it stays closed until SetActive,
    /// ActivateMenu or a bool ping opens it.
    /// </summary>
    public bool waitForActivation = true;
    public MenuContainer initialMenu;
    [SerializeField] private FadeOnStart fadeOnStart;
    public PauseEffect pauseEffect;
    public MenuAudio menuAudio;
    /// <summary>
    /// Switches on pause-menu behaviour: the pause input opens it, closing it unpauses time, a load
    /// closes it, and it is forced off outside the game world.
    /// </summary>
    public bool ingameMenu;
    public bool debugSelection;
    /// <summary>
    /// Passed as the event-data argument on every programmatic selection in this class.
    /// </summary>
    private const UnityEngine.EventSystems.BaseEventData DUMMY_EVENT = null;
    /// <summary>
    /// After time unpauses, Update returns early on two frames (2 → 1, then 1 → 0), so input and
    /// selection checks resume only on the third frame.
    /// </summary>
    private const int UNPAUSE_WAIT_FRAMES = 2;
    [FormerlySerializedAs("popupOptions")]
    public PopupMenuComponent.PopupOptions dirtyPopupText;

    /// <summary>
    /// GameObjects of every child menu component. ValidateSelection restores lastSelection when the
    /// event system selects something outside this set, including nothing.
    /// </summary>
    private readonly HashSet<GameObject> allowedSelections = new HashSet<GameObject>();
    private readonly HashSet<GameObject> navigation = new HashSet<GameObject>();

    /// <summary>
    /// Containers to return to. OnMenuActivate pushes on forward moves, Back pops, and every
    /// activation of the manager clears it.
    /// </summary>
    private readonly Stack<MenuContainer> history = new Stack<MenuContainer>();

    /// <summary>
    /// Broadcasts (navigation type, visible) pairs to the navigation components subscribed in
    /// SubscribeEvents; a pair of Any and false hides every one of them.
    /// </summary>
    private readonly SafeAction<NavigationMenuComponent.Navigation, bool>
        onNavigationEvent = new SafeAction<NavigationMenuComponent.Navigation, bool>();

    /// <summary>
    /// Raised as the last step of SetActive, with the new state.
    /// </summary>
    private readonly SafeAction<bool> onActivation = new SafeAction<bool>();

    /// <summary>
    /// Relays highlight changes to each container's HandleSelectionChanged. It is cleared as a
    /// whole on deactivation rather than unsubscribed per container.
    /// </summary>
    private readonly SafeAction<MenuComponent, GameObject> onSelectionChanged
        = new SafeAction<MenuComponent, GameObject>();

    private PopupMenuComponent popup;
    /// <summary>
    /// These arrays are filled once in Initialize and include inactive children.
    /// </summary>
    private MenuContainer[] menus;
    private MenuComponent[] menuComponents;
    private ConfigMenuComponent[] configurables;
    private RaisePopupMenuPingable[] popupRaisers;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// The last selection that was both allowed and active in the hierarchy. It is used to restore
    /// the selection and is saved before popups.
    /// </summary>
    private GameObject lastSelection;
    private bool initialized;

    // Whether there are menu components that are dirty
    private bool componentsDirty;

    // Whether some of the components differ from defaults
    private bool componentsDifferFromDefaults;

    /// <summary>
    /// Restored only when a popup is declined.
    /// </summary>
    private GameObject prePopupSelection;

    /// <summary>
    /// Set by ActivateMenu and cleared by the next CheckForInput, whether or not that call opened
    /// the menu.
    /// </summary>
    private bool activationPending;
    private bool isActive;

    private int waitFrames;

    public event global::System.Action<NavigationMenuComponent.Navigation, bool> OnNavigationEvent
    {
        add => onNavigationEvent.Subscribe(value);
        remove => onNavigationEvent.Unsubscribe(value);
    }

    public event global::System.Action<bool> OnActivation
    {
        add => onActivation.Subscribe(value);
        remove => onActivation.Unsubscribe(value);
    }
    
    public override bool CanBeInvoked => true;

    /// <summary>
    ///     Is the menu on.
    /// </summary>
    public bool IsActive => isActive;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this reads as (in-game and paused) or non-empty
    /// history. For example, a main menu with no history gives false, and its back button stays
    /// hidden.
    /// </summary>
    private bool MayActivateBackNavigation => ingameMenu && TimeManager.IsPaused || history.Count > 0;

    protected override void Start()
    {
        // Initialize also runs inside SetActive; calling it here hides every container before the
        // optional immediate opening.
        base.Start();
        Initialize();
        if (!waitForActivation)
        {
            SetActive(true);
        }
        if (ingameMenu)
        {
            SaveManager.OnPostLoad += HandlePostLoad;
        }

        TimeManager.PauseStateChanged += HandlePauseChanged;
    }

    private void HandleFocusChange(bool hasFocus)
    {
        // No need to pause / unpause for main menus and if the menu is already on.
        if (!ingameMenu ||
            isActive ||
            SceneManager.IsChangingScene ||
            PlayerManager.IsInventoryOpen)
        {
            return;
        }
        
        if (hasFocus)
        {
            TimeManager.Instance.UnPauseGame();
        }
        else
        {
            TimeManager.Instance.PauseGame();
        }
    }

    public bool IsRootMenu()
    {
        // True only for a main menu that has no history to go back to.
        return !ingameMenu && history.Count == 0;
    }

    private void HandlePauseChanged(bool isPaused)
    {
        // Any unpause, including the one from ResumeGame, arms the frame delay read in Update.
        if (!isPaused)
        {
            waitFrames = UNPAUSE_WAIT_FRAMES;
        }
    }

    private void HandlePostLoad()
    {
        // If loading was triggered from inside the ingame menu, turn off the menu.
        if (isActive)
        {
            SetActive(false);
            TimeManager.Instance.UnPauseGame();
        }
    }

    /// <summary>
    ///     Initiates stuff. Needed because can't do in Awake.
    /// </summary>
    private void Initialize()
    {
        // The guard makes the child lookup run once. Later calls, such as those from SetActive,
        // repeat only the game-world check below.
        if (!initialized)
        {
            // Passing true includes inactive children, so the hidden containers and popup are
            // found too.
            popup = GetComponentInChildren<PopupMenuComponent>(true);
            canvasGroup = GetComponent<CanvasGroup>();
            menus = GetComponentsInChildren<MenuContainer>(true);
            menuComponents = GetComponentsInChildren<MenuComponent>(true);
            popupRaisers = GetComponentsInChildren<RaisePopupMenuPingable>(true);

            navigation.UnionWith(
                menuComponents.Where(m => m is NavigationMenuComponent).Select(m => m.gameObject));

            allowedSelections.UnionWith(menuComponents.Select(m => m.gameObject));

            configurables = GetComponentsInChildren<ConfigMenuComponent>(true);

            for (var i = 0; i < menus.Length; i++)
            {
                // Containers start hidden; opening the menu later shows only initialMenu.
                menus[i].gameObject.SetActive(false);
            }

            initialized = true;
        }
        // If we are in the game world, and we still looking at the opening, deactivate the menu
        if (ingameMenu && !SceneManager.IsChangingScene && !SceneManager.IsLevelInGameWorld())
        {
            gameObject.SetActive(false);
        }
    }

    private void OnApplicationFocus(bool focus)
    {
    }

    private void PauseAndActivate()
    {
        // Nothing happens during a screen fade; since CheckForInput clears activationPending, a
        // pause press or a pending activation in that frame is dropped.
        if (!ScreenFadeManager.IsFading)
        {
            TimeManager.Instance.PauseGame();
            SetActive(true);
        }
    }

    /// <summary>
    ///     Detect input in the game state and switch to pause menu if necessary
    /// </summary>
    private void Update()
    {
        if (waitFrames > 0)
        {
            waitFrames--;
            return;
        }

        CheckForInput();
        ValidateSelection();
    }

    public void ActivateMenu()
    {
        activationPending = true;
    }

    private void CheckForInput()
    {
        // Opening needs an in-game menu with time running, and closing needs the open menu with
        // time paused. A main menu reads no input here.
        if (ingameMenu && !TimeManager.IsPaused)
        {
            if (InputManager.GameAction.Pause.WasPressed || activationPending)
            {
                if (SceneManager.IsLevelInGameWorld())
                {
                    PauseAndActivate();
                    // Mouse support in game menu
                    if (InputManager.GameAction.Pause.LastInputType == BindingSourceType.KeyBindingSource)
                    {
                        InputManager.MouseActive = true;
                    }
                }
            }
        }
        else if (ingameMenu && TimeManager.IsPaused && IsActive)
        {
            // Escape key or some rebinded key in the menu closes the pause menu
            if (InputManager.MenuAction.Close.WasPressed)
            {
                ResumeGame();
            }
        }

        // Cleared on every path, so ActivateMenu only works if the next frame that gets checked
        // finds the game running in the game world.
        activationPending = false;
    }

    /// <summary>
    ///     Select the object under selection earlier (lastSelection)
    /// </summary>
    private void ValidateSelection()
    {
        // While a closed in-game menu lets the game run, the selection is left alone and config
        // components are not checked.
        if (ingameMenu && !TimeManager.IsPaused)
        {
            return;
        }

        var currentSelection = EventSystem.current.currentSelectedGameObject;
        // A null selection is never in the set, so it falls into this branch and lastSelection is
        // re-selected if one exists. An allowed object that is active in the hierarchy becomes
        // lastSelection. An allowed but inactive object falls through to the search below.
        if (!allowedSelections.Contains(currentSelection))
        {
            if (!navigation.Contains(currentSelection) &&
                lastSelection != null)
            {
                EventSystem.current.SetSelectedGameObject(lastSelection, DUMMY_EVENT);
            }
        }
        else if (currentSelection != null && currentSelection.activeInHierarchy)
        {
            lastSelection = currentSelection;
        }
        else
        {
            // Picks the first component, in GetComponentsInChildren order, that is interactable
            // and active in the hierarchy. If none qualify, the selection is left unchanged.
            for (var i = 0; i < menuComponents.Length; i++)
            {
                if (menuComponents[i].IsInteractable && menuComponents[i].gameObject.activeInHierarchy)
                {
                    BedLog.Log(this, "No valid selection. Selecting " + menuComponents[i].name);
                    EventSystem.current.SetSelectedGameObject(menuComponents[i].gameObject, DUMMY_EVENT);
                    lastSelection = menuComponents[i].gameObject;
                    break;
                }
            }
        }

        // Runs every frame while the menu can be used, which keeps the Apply and Revert buttons in
        // step with edits.
        CheckModifiedValues();
    }

    /// <summary>
    ///     Subscribes to events, like subscribe to OnRequestActivation,
    /// </summary>
    private void SubscribeEvents(bool active)
    {
        // Takes the same flag as SetActive; deactivation removes each handler added in the true
        // branch.
        if (active)
        {
            foreach (var menu in menus)
            {
                menu.OnRequestActivation += OnMenuActivate;
                onSelectionChanged.Subscribe(menu.HandleSelectionChanged);
            }

            foreach (var component in menuComponents)
            {
                component.OnRequestAllInteractable += SetAllInteractable;
                component.OnHighlightChanged += HandleMenuComponentHighlightChanged;
                var navigationMenu = component as NavigationMenuComponent;
                if (navigationMenu != null)
                {
                    navigationMenu.OnRequestNavigationAction += HandleNavigationRequest;
                    // The manager's broadcast controls each navigation component's visibility.
                    OnNavigationEvent += navigationMenu.HandleNavigationEvent;
                }
            }

            foreach (var raiser in popupRaisers)
            {
                raiser.OnRequestPopup += DoPopup;
            }
        }
        else
        {
            foreach (var menu in menus)
            {
                menu.OnRequestActivation -= OnMenuActivate;
            }

            foreach (var component in menuComponents)
            {
                component.OnRequestAllInteractable -= SetAllInteractable;
                component.OnHighlightChanged -= HandleMenuComponentHighlightChanged;
                var navigationMenu = component as NavigationMenuComponent;
                if (navigationMenu != null)
                {
                    navigationMenu.OnRequestNavigationAction -= HandleNavigationRequest;
                    OnNavigationEvent -= navigationMenu.HandleNavigationEvent;
                }
            }

            foreach (var raiser in popupRaisers)
            {
                raiser.OnRequestPopup -= DoPopup;
            }
            onSelectionChanged.Clear();
        }
    }

    private void HandleMenuComponentHighlightChanged(MenuComponent menuComponent, bool highlighted)
    {
        // The highlight flag is dropped; containers get the component and the last valid
        // selection.
        onSelectionChanged.Invoke(menuComponent, lastSelection);
    }

    /// <summary>
    ///     Deactivates and activates correct input set.
    /// </summary>
    private void SetInputs(bool isMenuActive)
    {
        // Whatever set is active now is replaced by the menu set when opening and by the game set
        // when closing.
        var source = isMenuActive ? InputManager.MenuInputSet : InputManager.GameInputSet;
        InputManager.DeactivateInputSet(InputManager.InputSet);
        InputManager.ActivateInputSet(source);
    }

    /// <summary>
    ///     Used to force a selection highlight update after the component has been set up
    /// </summary>
    private IEnumerator FixSelection()
    {
        // Nothing happens without a selection. Otherwise the same object is re-selected after the
        // end of the frame, once the new container's components exist.
        var selection = EventSystem.current.currentSelectedGameObject;
        if (selection != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
            yield return new WaitForEndOfFrame();
            EventSystem.current.SetSelectedGameObject(selection, DUMMY_EVENT);
        }
    }

    /// <summary>
    ///     Checks if values in slidepanel or resolution change have been modified
    /// </summary>
    private void CheckModifiedValues()
    {
        // Only config components that are active in the hierarchy and interactable count. Events
        // fire only on a change: the first dirty edit flips false to true and shows Apply once;
        // later frames with the same state send nothing.
        var differFromDefaults = false;
        var dirty = false;
        for (var i = 0; i < configurables.Length; i++)
        {
            var configurable = configurables[i];
            if (configurable.gameObject.activeInHierarchy && configurable.IsInteractable)
            {
                if (configurable.DiffersFromDefaults)
                {
                    differFromDefaults = true;
                }

                if (configurable.Dirty)
                {
                    dirty = true;
                }
            }
        }

        if (componentsDirty != dirty)
        {
            onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Apply, dirty);
        }

        if (componentsDifferFromDefaults != differFromDefaults)
        {
            onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Revert, differFromDefaults);
        }

        // The flags are stored after the comparisons, so each change is reported exactly once.
        componentsDirty = dirty;
        componentsDifferFromDefaults = differFromDefaults;
    }

    private void ActivateInitialMenu()
    {
        if (initialMenu != null)
        {
            initialMenu.Activate(MenuContainer.ActivationDirection.Forwards, null);
            // Hides all navigation components; for an in-game menu the back button is shown again,
            // because back at the root closes the menu.
            onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Any, false);
            if (ingameMenu)
            {
                onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Back, true);
            }

            StartCoroutine(FixSelection());
        }
    }

    /// <summary>
    ///     Handles the shifting of menus in <code>CanvasGroup</code>s.
    /// </summary>
    private void OnMenuActivate(MenuContainer activatedMenu, MenuContainer.ActivationDirection dir)
    {
        // Each other container that is still shown is handled here. On a forward move it is pushed
        // unless it is already the top of history or the top can coexist with it. Each such
        // container is then told about the newly activated one. Backward moves push nothing.
        // Example: with A shown and an empty history, opening B forwards pushes A.
        for (var i = 0; i < menus.Length; i++)
        {
            if (menus[i] != activatedMenu && menus[i].gameObject.activeSelf)
            {
                var topOfHistory = history.SafePeek();
                if (dir == MenuContainer.ActivationDirection.Forwards && topOfHistory != menus[i])
                {
                    // Dirty edits interrupt a forward move. The popup applies or reverts them,
                    // which also clears componentsDirty through CheckModifiedValues, and then the
                    // same activation runs again. The remaining containers are skipped until then.
                    if (componentsDirty && popup != null)
                    {
                        DoPopup(dirtyPopupText, state =>
                        {
                            HandleDirtyPopupMenuChange(state);
                            OnMenuActivate(activatedMenu, dir);
                        });
                        return;
                    }

                    if (topOfHistory == null || !topOfHistory.CanCoexistWith(menus[i]))
                    {
                        history.Push(menus[i]);
                    }
                }

                menus[i].HandleOtherMenuActivation(activatedMenu);
            }
        }

        // Back visibility is recalculated after the history may have grown.
        onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Back, MayActivateBackNavigation);
    }

    /// <summary>
    ///     Popup utility function. Also disables menu components while it is up.
    /// </summary>
    public void DoPopup(PopupMenuComponent.PopupOptions options, global::System.Action<bool> callback)
    {
        // The selection is saved so a declined popup can restore it. The combined delegate calls
        // HandlePopupFinished before the caller's callback, so components are interactable again
        // when the callback runs. Components are disabled only if popup.DoPopup returns true.
        prePopupSelection = lastSelection;
        if (popup != null && popup.DoPopup(options, new global::System.Action<bool>(HandlePopupFinished) + callback))
        {
            SetAllInteractable(false);
        }
    }

    private void ApplyDirtyPopupResult(bool accepted)
    {
        // Accepting applies the dirty values and declining reverts them to their saved states. The
        // flags are recomputed at once, so the retried Back, ResumeGame or menu change no longer
        // sees dirty components.
        if (accepted)
        {
            Apply();
        }
        else
        {
            RevertToSavedStates();
        }

        CheckModifiedValues();
    }

    private void HandleDirtyPopupBack(bool accepted)
    {
        ApplyDirtyPopupResult(accepted);
        Back();
    }

    private void HandleDirtyPopupMenuChange(bool accepted)
    {
        ApplyDirtyPopupResult(accepted);
    }

    private void HandlePopupFinished(bool accepted)
    {
        SetAllInteractable(true);

        // Only a declined popup restores the earlier selection.
        if (!accepted) EventSystem.current.SetSelectedGameObject(prePopupSelection, DUMMY_EVENT);
    }

    /// <summary>
    ///     Handles actions from navigation components. Calls the correct methods.
    /// </summary>
    private void HandleNavigationRequest(NavigationMenuComponent.Navigation type)
    {
        // Maps requests to actions; Close resumes the game, while Any, Select and None do nothing.
        switch (type)
        {
            case NavigationMenuComponent.Navigation.Back:
                Back();
                break;
            case NavigationMenuComponent.Navigation.Revert:
                RevertToDefaults();
                break;
            case NavigationMenuComponent.Navigation.Apply:
                Apply();
                break;
            case NavigationMenuComponent.Navigation.Close:
                ResumeGame();
                break;
            case NavigationMenuComponent.Navigation.Any:
            case NavigationMenuComponent.Navigation.Select:
            case NavigationMenuComponent.Navigation.None:
            default:
                break;
        }
    }

    /// <summary>
    ///     Sets all menu components activation state. Does not handle activating menu containers, though triggers it.
    /// </summary>
    public void SetActive(bool active)
    {
        // A non-silent call, so closing an in-game menu plays the normal close snapshot.
        SetActive(active, false);
    }

    public void SetActive(bool active, bool silent)
    {
        Initialize();
        // Outside the game world an in-game menu is forced closed, and silently, so the
        // CloseSilent snapshot is used.
        if (ingameMenu && !SceneManager.IsLevelInGameWorld())
        {
            active = false;
            silent = true;
        }

        // Hides every navigation component first; ActivateInitialMenu and later menu changes show
        // the ones that apply again.
        onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Any, false);

        SetInteractable(active);

        SubscribeEvents(active);

        if (active)
        {
            // Opening always starts from the initial menu with an empty history.
            history.Clear();
            for (var i = 0; i < menus.Length; i++)
            {
                menus[i].gameObject.SetActive(false);
            }

            ActivateInitialMenu();
        }
        else if (ingameMenu)
        {
            // Closing an in-game menu forgets the selection and switches off the containers that
            // are shown; a main menu's containers are left as they are.
            lastSelection = null;
            for (var i = 0; i < menus.Length; i++)
            {
                if (menus[i].gameObject.activeInHierarchy)
                {
                    menus[i].SetActivation(false, null);
                }
            }
        }

        if (pauseEffect != null)
        {
            pauseEffect.HandlePauseChanged(active);
        }

        SetInputs(active);
        InputManager.ResetVibration();

        if (!active)
        {
            // Reset mouse activity when inactive
            InputManager.MouseActive = false;
        }

        if (menuAudio != null && ingameMenu)
        {
            // Open when activating; when closing, Close or CloseSilent depending on silent.
            menuAudio.UpdateAudioSnapshot(active
                ? MenuAudio.SnapshotState.Open
                : silent
                    ? MenuAudio.SnapshotState.CloseSilent
                    : MenuAudio.SnapshotState.Close);
        }

        // Prevent the screen from turning off while the menu is off
        if (active)
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
        else
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        // Set only after all other steps, so code that runs during them still sees the old state.
        isActive = active;

        onActivation.Invoke(active);
    }

    public void SetAllInteractable(bool interactable)
    {
        // Only components whose own GameObject is active (activeSelf) are changed, whatever the
        // state of their parents.
        for (var i = 0; i < menuComponents.Length; i++)
        {
            if (menuComponents[i].gameObject.activeSelf)
            {
                menuComponents[i].SetInteractive(interactable);
            }
        }
    }

    public void SetInteractable(bool state)
    {
        // Only the canvas group flag changes; the components' own interactable state is left
        // alone.
        canvasGroup.interactable = state;
    }

    /// <summary>
    ///     Handles back actions. Calls back for the <code>MenuContainer</code>s and <code>MenuComponent</code>s.
    ///     Will resume the game with ingameMenu if we are on the main pause menu.
    /// </summary>
    public void Back()
    {
        // With dirty values, a popup comes first; HandleDirtyPopupBack then calls Back again with
        // the flags already cleared.
        if (componentsDirty && popup != null)
        {
            DoPopup(dirtyPopupText, HandleDirtyPopupBack);
            return;
        }

        // The popped container is activated backwards, so OnMenuActivate pushes nothing. With an
        // empty history an in-game menu closes and unpauses, and a main menu only runs the steps
        // below.
        if (history.Count > 0)
        {
            var previous = history.Pop();
            previous.Activate(MenuContainer.ActivationDirection.Backwards, null);
        }
        else if (ingameMenu)
        {
            SetActive(false);
            TimeManager.Instance.UnPauseGame();
        }

        onNavigationEvent.Invoke(NavigationMenuComponent.Navigation.Back, MayActivateBackNavigation);
        // Any dirty values still left are reverted on every back step.
        RevertToSavedStates();
    }

    /// <summary>
    ///     Turns off the pause menu. Shows a popup with choice is there are dirty components.
    /// </summary>
    public void ResumeGame()
    {
        // Same popup-then-retry pattern as Back, through HandleDirtyPopupResume.
        if (componentsDirty && popup != null)
        {
            DoPopup(dirtyPopupText, HandleDirtyPopupResume);
            return;
        }

        SetActive(false);
        TimeManager.Instance.UnPauseGame();
    }

    public void HandleDirtyPopupResume(bool accepted)
    {
        ApplyDirtyPopupResult(accepted);
        ResumeGame();
    }
    
    /// <summary>
    ///     Applies values for activate, interactable, visible, modified <code>ConfigMenuComponent</code>s
    /// </summary>
    public void Apply()
    {
        // Only dirty components that are interactable and active in the hierarchy are applied.
        for (var i = 0; i < configurables.Length; i++)
        {
            var config = configurables[i];
            if (config.IsInteractable && config.gameObject.activeInHierarchy && config.Dirty)
            {
                configurables[i].ApplyConfig();
            }
        }
    }

    /// <summary>
    ///     Reverts values for activate, interactable, visible, modified <code>ConfigMenuComponent</code>s
    /// </summary>
    public void RevertToDefaults()
    {
        // Resets components that differ from defaults, whether or not they are dirty.
        for (var i = 0; i < configurables.Length; i++)
        {
            var config = configurables[i];
            if (config.IsInteractable && config.gameObject.activeInHierarchy && config.DiffersFromDefaults)
            {
                config.RevertToDefaults();
            }
        }
    }

    /// <summary>
    ///     Reverts values for activate, interactable, visible, modified <code>ConfigMenuComponent</code>s
    /// </summary>
    public void RevertToSavedStates()
    {
        // Undoes unapplied edits of dirty components that are interactable and active in the
        // hierarchy.
        for (var i = 0; i < configurables.Length; i++)
        {
            var config = configurables[i];
            if (config.IsInteractable && config.gameObject.activeInHierarchy && config.Dirty)
            {
                config.RevertToNonDirty();
            }
        }
    }
    
    public void LoadLastSave()
    {
        SaveManager.Instance.LoadAsync();
    }

    /// <summary>
    /// The menu keeps no saved state; both state methods are empty.
    /// </summary>
    public override void SetState(IReader reader) { }

    public override void GetState(IWriter writer) { }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        // A bool ping opens or closes the menu non-silently; any other type is logged.
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                SetActive(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.ZaldeLix.MenuManager;

    private void OnDestroy()
    {
    }

    public void MigrateLocalization()
    {
        // Copies the popup's three plain texts into their localization fields.
        dirtyPopupText.LOCALIZATION_text = dirtyPopupText.text;
        dirtyPopupText.LOCALIZATION_acceptText = dirtyPopupText.acceptText;
        dirtyPopupText.LOCALIZATION_backText = dirtyPopupText.backText;
    }
}
