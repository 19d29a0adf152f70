/*
 * Sets an interpolator's target from four UI events: game pause, pause-menu activation, inventory
 * open or close, and the large collectible view. For each event type, flags say whether entering
 * or exiting shows the element, hides it, or leaves it alone. GetActivation maps an event and
 * direction to true, false or null, and HandleState only changes the target for a non-null result.
 * Reset configures the interpolator when the component is added.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;

public sealed class UIHideOnPause : MonoBehaviour
{
    [System.Flags]
    public enum ActivationState
    {
        /// <summary>
        /// Flags combine per event. If both show and hide are set for the same direction, show wins
        /// because it is checked first.
        /// </summary>
        ShowOnEnter = 1 << 0,
        HideOnEnter = 1 << 1,
        ShowOnExit = 1 << 2,
        HideOnExit = 1 << 3,
    };

    public enum UIType
    {
        Menu,
        Pause,
        Inventory,
        CollectibleUILarge
    }

    public TInterpolator pauseInterpolator;

    [EnumFlag]
    public ActivationState menu;

    [EnumFlag]
    public ActivationState pause;

    [EnumFlag]
    public ActivationState inventory;

    [EnumFlag]
    public ActivationState collectibleUILarge;

    void Reset()
    {
        pauseInterpolator = GetComponent<TInterpolator>();
        // The interpolator starts fully shown.
        pauseInterpolator.setTAtStart = true;
        pauseInterpolator.SetTRaw(1);
        // Unscaled time lets the fade run while the time scale is zero during pause.
        pauseInterpolator.timeMode = UnityEngine.AnimatorUpdateMode.UnscaledTime;
        pauseInterpolator.durationIn = 0.5f;
        pauseInterpolator.durationOut = 0.3f;

        var on_pause = GetComponent<CanvasGroupInterpolatee>();

        if (pauseInterpolator.interpolateeBehaviours == null)
        {
            pauseInterpolator.interpolateeBehaviours = new MonoBehaviour[0];
        }

        // Avoids adding the same interpolatee twice when Reset runs again.
        if (!pauseInterpolator.interpolateeBehaviours.Contains(on_pause))
        {
            ArrayUtility.Add(ref pauseInterpolator.interpolateeBehaviours, (MonoBehaviour)on_pause);
        }
    }

    /// <summary>
    /// Returns null for a type with no case, which leaves the target unchanged.
    /// </summary>
    bool? GetActivation(UIType type, bool active)
    {
        switch (type)
        {
            case UIType.Menu:
                return GetActivation(menu, active);
            case UIType.Pause:
                return GetActivation(pause, active);
            case UIType.Inventory:
                return GetActivation(inventory, active);
            case UIType.CollectibleUILarge:
                return GetActivation(collectibleUILarge, active);
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// With ShowOnEnter | HideOnExit, entering gives true and exiting gives false. A flag value of
    /// 0 gives null in both directions.
    /// </summary>
    bool? GetActivation(ActivationState type, bool active)
    {
        if (active)
        {
            if ((type & ActivationState.ShowOnEnter) > 0)
            {
                return true;
            }
            else if ((type & ActivationState.HideOnEnter) > 0)
            {
                return false;
            }
        }
        else
        {
            if ((type & ActivationState.ShowOnExit) > 0)
            {
                return true;
            }
            else if ((type & ActivationState.HideOnExit) > 0)
            {
                return false;
            }
        }

        return null;
    }

    void Start()
    {
        TimeManager.PauseStateChanged += HandlePause;
        IngameUIManager.PauseMenu.OnActivation += HandleMenu;
        IngameUIManager.CollectibleUI.Large.OnVisibilityStateChanged += HandleCollectibleUILarge;

        if (PlayerManager.PlayerExists)
        {
            // Inventory events are only hooked when a player exists.
            PlayerManager.Inventory.InventoryChanged += HandleInventory;
        }
    }

    void HandleInventory(InventoryUpdateState state)
    {
        switch (state)
        {
            case InventoryUpdateState.Opened:
                HandleState(UIType.Inventory, true);
                break;
            case InventoryUpdateState.Closed:
                HandleState(UIType.Inventory, false);
                break;
        }
    }

    void HandleCollectibleUILarge(bool active)
    {
        HandleState(UIType.CollectibleUILarge, active);
    }

    void HandlePause(bool active)
    {
        HandleState(UIType.Pause, active);
    }

    void HandleMenu(bool active)
    {
        HandleState(UIType.Menu, active);
    }

    void HandleState(UIType type, bool active)
    {
        var newState = GetActivation(type, active);

        if (newState.HasValue)
        {
            pauseInterpolator.SetTarget(newState.Value ? 1 : 0);
        }
    }
}
