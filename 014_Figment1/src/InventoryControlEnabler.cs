/*
 * Drives the inventory touch button, which is shown only while the player holds items, and
 * switches its sprite between closed, open and "can use item" images. InitializeInternal, called
 * from the base Initialize, hooks the inventory and nearest-interactable events when a player
 * exists. Each update then re-checks whether an item can be placed on the current interactable, so
 * the sprite also follows changes that raise no event. Switching to the usable sprite also flashes
 * the control and sets the base state to Active, which raises its alpha; other cases return it to
 * Default.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

public class InventoryControlEnabler : TouchControlEnabler
{
    [SerializeField] private Sprite inventoryClosedSprite;
    [SerializeField] private Sprite inventoryOpenSprite;
    [SerializeField] private Sprite inventoryCanUseItemSprite;

    private bool inventoryOpenState;
    private TouchButtonControl button;
    private bool canCurrentlyPlaceItem;
    private Interactable currentInteractable;
    private TouchControlAnimator animator;
    private bool isInitialized;

    protected override bool IsActive()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
        {
            return false;
        }

        return PlayerManager.Inventory.HasItems;
    }

    /// <summary>
    /// The events are hooked only if a player exists at this moment; otherwise the button keeps
    /// whatever sprite it had until a later Initialize runs.
    /// </summary>
    protected override void InitializeInternal()
    {
        button = GetComponent<TouchButtonControl>();
        animator = GetComponent<TouchControlAnimator>();

        if (PlayerManager.PlayerManagerAndPlayerExists)
        {
            PlayerManager.Inventory.InventoryChanged += OnInventoryChanged;
            PlayerManager.Interact.NearestObjectChanged += OnInteractableChanged;
        }

        isInitialized = true;
    }

    private void OnInventoryChanged(InventoryUpdateState state)
    {
        if (state == InventoryUpdateState.Opened)
        {
            button.button.Sprite = inventoryOpenSprite;
        }
        else if (state == InventoryUpdateState.Closed)
        {
            // On closing, the sprite is worked out from the current nearest interactable rather
            // than the cached flag, so it is right even if the interactable changed while the
            // inventory was open.
            UpdateInventorySprite(InteractionHintUtility.CanPlaceItem(PlayerManager.Interact.NearestInteractable));
        }
    }

    protected override void UpdateInternal()
    {
        // Nothing to check until an interactable has been reported, or while the button component
        // is disabled.
        if (!PlayerManager.PlayerManagerAndPlayerExists || currentInteractable == null || !button.enabled)
        {
            return;
        }

        var shouldPlaceItem = InteractionHintUtility.CanPlaceItem(currentInteractable);
        // Acting only on a change keeps the flash animation from being restarted every frame.
        if (shouldPlaceItem != canCurrentlyPlaceItem)
        {
            UpdateInventorySprite(shouldPlaceItem);
            canCurrentlyPlaceItem = shouldPlaceItem;
        }
    }

    private void OnEnable()
    {
        // OnEnable runs before Start, so on the first enable button and animator are still unset;
        // the guard skips that call and later re-enables restore the cached sprite.
        if (isInitialized)
        {
            UpdateInventorySprite(canCurrentlyPlaceItem);
        }
    }

    private void UpdateInventorySprite(bool canPlaceItem)
    {
        if (canPlaceItem)
        {
            // A non-looping start plays the flash for one animation duration.
            animator.StartAnimating(TouchControlAnimationType.InteractionAvailableFlash, false);
            SetState(TouchControlState.Active);

            button.button.Sprite = inventoryCanUseItemSprite;
        }
        else
        {
            SetState(TouchControlState.Default);

            button.button.Sprite = inventoryClosedSprite;
        }
    }

    private void OnInteractableChanged(Interactable interactable)
    {
        UpdateInventorySprite(InteractionHintUtility.CanPlaceItem(interactable));
        currentInteractable = interactable;
    }
}
