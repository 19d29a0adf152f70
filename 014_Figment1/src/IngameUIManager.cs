/*
 * Keeps one in-game UI object alive and exposes its child UI components through static properties.
 * EnsureExistence adopts a manager already in the scene, or asynchronously creates a touch
 * ("mobile") or standard variant based on the last input binding type. Start adopts a scene-placed
 * manager, destroys duplicates and subscribes to input binding changes. When input switches
 * between touch and controller, ChangeUIType tears down the current UI, builds the other variant,
 * restores black bar cover and notifies listeners. The instance, creation flag, current type and
 * enabled flag are static, so they survive each swap.
 */
using UnityEngine;
using ZaldeLix.Utility;
using System;
using InControl;
using ZaldeLix.LegacyManagers;

// Middleman script to hold references to major UI scripts
// Because it's also a Manager, it guarantees their placement in the scene and provides a global way to access them

public sealed class IngameUIManager : MonoBehaviour 
{
    private static IngameUIManager instance = null;
    /// <summary>
    /// True only while an awaited creation is in flight, so repeated EnsureExistence calls during
    /// the await return early instead of starting a second manager.
    /// </summary>
    private static bool isCreating = false;

    public enum UIType {
        Touch, Controller,
        // Screen states some callers compare with; CurrentUIType only ever holds Touch or Controller.
        None, Player, Paused, StartGame
    }
    /// <summary>
    /// Subscribers live in a static SafeAction, so they stay registered across the
    /// destroy-and-recreate swaps done by ChangeUIType.
    /// </summary>
    private static readonly SafeAction<UIType> onUITypeChanged = new SafeAction<UIType>();
    public static event Action<UIType> OnUITypeChanged {
        add => onUITypeChanged.Subscribe(value);
        remove => onUITypeChanged.Unsubscribe(value);
    }

    /// <summary>
    /// Stays Touch until EnsureExistence or ChangeUIType sets it from the input binding type.
    /// </summary>
    private static UIType currentUIType = UIType.Touch;

    /// <summary>
    /// EnsureExistence is async void, so a scene-placed manager is adopted before this returns, but
    /// a newly created one may not be, and the getter can then return null.
    /// </summary>
    public static IngameUIManager Instance {
        get {
            if (instance == null)
                EnsureExistence();
            return instance;
        }
    }
    public static bool Exists => instance != null;

    public static async void EnsureExistence() {
        if (instance != null || isCreating)
            return;

        IngameUIManager uiManager = FindObjectOfType<IngameUIManager>();
        if (uiManager == null) {
            // For example, a TouchBindingSource picks Touch and loads the "mobile" variant; any
            // other source picks Controller and the default variant.
            currentUIType = InputManager.LastBindingSourceType == BindingSourceType.TouchBindingSource ? UIType.Touch : UIType.Controller;

            isCreating = true;
            try {
                if (currentUIType == UIType.Touch) {
                    uiManager = await ManagerManager.CreateManager<IngameUIManager>("mobile");
                    uiManager.name = "IngameUIManager(Mobile)";
                }
                else {
                    uiManager = await ManagerManager.CreateManager<IngameUIManager>();
                    uiManager.name = "IngameUIManager(Standard)";
                }
            }
            finally {
                // Resets in finally so a failed creation doesn't block every later EnsureExistence
                // call.
                isCreating = false;
            }
        }

        // Reached for both found and created managers; UIEnabled is set only after Initialize has
        // run.
        instance = uiManager;
        uiManager.Initialize();
        UIEnabled = true;
    }

    public static UIType CurrentUIType => currentUIType;

    /// <summary>
    /// UIEnabled sets its alpha to 1 when true and 0 when false.
    /// </summary>
    public CanvasGroup uiEnabledGroup;


    /// <summary>
    /// Handler for InputManager.BindingSourceTypeChanged, hooked up in Start. With no manager yet,
    /// it only records the new type and notifies.
    /// </summary>
    private static async void ChangeUIType(BindingSourceType type) {
        UIType newUIType = type == BindingSourceType.TouchBindingSource ? UIType.Touch : UIType.Controller;
        if (instance == null) {
            currentUIType = newUIType;
            onUITypeChanged.Invoke(newUIType);
            return;
        }

        // Don't do the anything if the types match up
        if (currentUIType == newUIType)
            return;

        if (PlayerManager.PlayerManagerAndPlayerExists) {
            PlayerManager.Inventory.CloseInventory();
        }

        // Captured before the old UI is destroyed; the black bar values are reapplied to the new
        // BlackBars once it exists.
        bool wasPaused = IngameUIManager.PauseMenu.IsActive;
        float blackbarCover = IngameUIManager.BlackBars.Cover;
        float blackbarTarget = IngameUIManager.BlackBars.LastTarget;

        // Checks the type being left, so the photo booth is closed only when leaving the touch UI.
        if (currentUIType == UIType.Touch) {
            if (IngameUIManager.PhotoBooth != null)
                IngameUIManager.PhotoBooth.CloseBooth();
        }

        CollectibleUI.ShowLargeUI(false);

        // The pause menu is destroyed with the old object, so the game is unpaused instead of
        // staying paused without a menu.
        if (wasPaused) {
            IngameUIManager.PauseMenu.SetActive(false);
            TimeManager.Instance.UnPauseGame();
        }

        Destroy(instance.gameObject);

        IngameUIManager uiManager = null;
        // While this is set, any Instance access during the await returns without creating another
        // manager.
        isCreating = true;
        try {
            if (newUIType == UIType.Touch) {
                uiManager = await ManagerManager.CreateManager<IngameUIManager>("mobile");
                uiManager.name = "IngameUIManager(Touch)";
            }
            else {
                uiManager = await ManagerManager.CreateManager<IngameUIManager>();
                uiManager.name = "IngameUIManager(Standard)";
            }
        }
        finally {
            isCreating = false;
        }

        instance = uiManager;
        uiManager.Initialize();
        // Set only after the new manager is ready, so SetButtonHint keeps using the old type
        // during the swap.
        currentUIType = newUIType;

        IngameUIManager.BlackBars.SetCover(blackbarCover, blackbarTarget);
        onUITypeChanged.Invoke(newUIType);
    }  // ChangeUIType()
    
    /// <summary>
    /// Reparents under the scene root, keeping world position, and caches the first active matching
    /// component of each kind; missing ones stay null, which is why ChangeUIType null-checks
    /// PhotoBooth.
    /// </summary>
    private void Initialize() {
        Transform uiRoot = GetComponent<Transform>();
        uiRoot.SetParent(ManagerRoot.SceneRoot, true);

        blackBars = uiRoot.GetComponentInChildren<BlackBars>();
        buttonHint = uiRoot.GetComponentInChildren<ButtonHint>();
        inventory = uiRoot.GetComponentInChildren<InventoryUI>();
        barUIs = uiRoot.GetComponentInChildren<BarUIController>();
        levelText = uiRoot.GetComponentInChildren<LevelTextUI>();
        collectibleUI = uiRoot.GetComponentInChildren<CollectibleUIController>();
        photoBooth = uiRoot.GetComponentInChildren<PhotoBooth>();
        subtitles = uiRoot.GetComponentInChildren<SubtitleContainer>();
        pauseMenu = uiRoot.GetComponentInChildren<MenuManager>();
        safeZone = uiRoot.GetComponentInChildren<SafeZone>();
    }

    private void Start() {
        if (instance == null) {  // If we don't have an instance yet, this script becomes it
            instance = this;
            Initialize();

            if (uiEnabledGroup != null)
                uiEnabledGroup.alpha = UIEnabled ? 1 : 0;
        }
        else if (instance != this) {  // If there's a second and differing instance of this manager, warn and delete this
            this.Warning("Multiple Ingame UI Managers in scene.");
            Destroy(gameObject);
            return;
        }

        // The inventory hook is added only if the player already exists when Start runs.
        InputManager.BindingSourceTypeChanged += ChangeUIType;
        if (PlayerManager.IsManagerLoaded && PlayerManager.PlayerExists)
            PlayerManager.Inventory.InventoryChanged += SetButtonHintForInventoryState;
    }  // Start()


    #region UI References
    private SubtitleContainer subtitles;
    private BlackBars blackBars;
    private ButtonHint buttonHint;
    private InventoryUI inventory;
    private BarUIController barUIs;
    private LevelTextUI levelText;
    private CollectibleUIController collectibleUI;
    private MenuManager pauseMenu;
    private SafeZone safeZone;
    private PhotoBooth photoBooth;


    /// <summary>
    /// Each accessor goes through Instance, so reading one can trigger EnsureExistence.
    /// </summary>
    public static SafeZone SafeZone => Instance.safeZone;

    public static MenuManager PauseMenu => Instance.pauseMenu;
    public static SubtitleContainer Subtitles => Instance.subtitles;
    public static BlackBars BlackBars => Instance.blackBars;
    public static InventoryUI Inventory => Instance.inventory;
    public static BarUIController BarUIs => Instance.barUIs;
    public static LevelTextUI LevelText => Instance.levelText;
    public static CollectibleUIController CollectibleUI => Instance.collectibleUI;
    public static PhotoBooth PhotoBooth => Instance.photoBooth;

    // Is there a cutscene playing or the player frozen?
    public static bool CinematicPlaying {
        // True when the player can't walk while idle in interaction, neither knocked back nor
        // jumping and with the inventory closed; black bars targeting any cover above 0 also
        // count.
        get {
            if (!PlayerManager.PlayerManagerAndPlayerExists)
                return false;

            return (
                     !PlayerManager.CanWalk &&
                     PlayerManager.Interact.interactionState == PlayerInteract.InteractionState.Idle &&
                     !PlayerManager.State.IsAny(PlayerState.KnockedBack, PlayerState.Jumping) &&
                     !PlayerManager.Inventory.InventoryOpen
                   ) ||
                   BlackBars.LastTarget > 0;
        }
    }
    #endregion  // UI References


    /// <summary>
    /// Closed clears the hint; Opened and Updated show close-inventory and use actions; other
    /// states leave the hint unchanged.
    /// </summary>
    private void SetButtonHintForInventoryState(InventoryUpdateState state) {
        switch (state) {
            case InventoryUpdateState.Closed:
                DisableButtonHint();
                break;
            case InventoryUpdateState.Opened:
            case InventoryUpdateState.Updated:
                SetButtonHint(ButtonHintType.Use | ButtonHintType.UseItem, "EMPTY", "ACTION_CLOSE_INVENTORY", "ACTION_USE");
                break;
        }
    }

    /// <summary>
    /// A hint value of 0 sets no ButtonHintType flags.
    /// </summary>
    public static void DisableButtonHint() {
        SetButtonHint(0, "EMPTY", "EMPTY", "EMPTY");
    }
    /// <summary>
    /// Fills the item slot with the open-inventory action.
    /// </summary>
    public static void SetButtonHint(ButtonHintType hint, string interactableTitle, string useTitle) {
        SetButtonHint(hint, interactableTitle, "ACTION_OPEN_INVENTORY", useTitle);
    }
    public static void SetButtonHint(ButtonHintType hint, string interactableTitle, string useItemTitle, string useTitle) {
        if (currentUIType != UIType.Touch) {  // Don't show on touch screens
            Instance.buttonHint.SetHint(hint, interactableTitle, useItemTitle, useTitle);
        }
    }


    /// <summary>
    /// Goes through Inventory and so through Instance.
    /// </summary>
    public static bool IsAnimatingInventory => Inventory.IsAnimatingInventory;


    // Interface components

    private static bool uiEnabled;
    /// <summary>
    /// The setter goes through Instance, so setting it can trigger creation; EnsureExistence sets
    /// it true once a manager is initialized.
    /// </summary>
    public static bool UIEnabled {
        get => uiEnabled;
        set {
            uiEnabled = value;
            Instance.uiEnabledGroup.alpha = value ? 1 : 0;
            onUIEnabled.Invoke(value);
        }
    }

    /// <summary>
    /// Static like onUITypeChanged, so listeners outlive manager swaps.
    /// </summary>
    private static SafeAction<bool> onUIEnabled = new SafeAction<bool>();
    public static event Action<bool> OnUIEnabled {
        add => onUIEnabled.Subscribe(value);
        remove => onUIEnabled.Unsubscribe(value);
    }

}  // IngameUIManager
