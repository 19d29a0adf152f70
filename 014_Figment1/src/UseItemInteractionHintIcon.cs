/*
 * Keeps an interpolator in line with whether the item can be placed on the player's nearest
 * interactable. When the nearest object changes, the handler calls SetTarget. On every update the
 * check is repeated, and SetT is called only when the result flips.
 */
using ZaldeLix;
using ZaldeLix.Utility;
using UnityEngine;

public class UseItemInteractionHintIcon : MonoBehaviour
{
    [SerializeField] TInterpolator interpolator;

    bool canCurrentlyUseItem;
    Interactable currentInteractable;

    void Start()
    {
        // If no player exists at Start, this handler is never subscribed, so currentInteractable
        // stays null and UpdateIcon returns early every frame.
        if (PlayerManager.PlayerManagerAndPlayerExists)
            PlayerManager.Interact.NearestObjectChanged += OnNearestInteractableChanged;

        Updater.UpdateEvent += UpdateIcon; // constantly update the icon
    }

    void UpdateIcon()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
            return;

        if (currentInteractable == null)
            return;

        var result = InteractionHintUtility.CanPlaceItem(currentInteractable);
        if (result != canCurrentlyUseItem)
        {
            interpolator.SetT(result ? 1 : 0);
            canCurrentlyUseItem = result;
        }
    }

    void OnNearestInteractableChanged(Interactable interactable)
    {
        canCurrentlyUseItem = InteractionHintUtility.CanPlaceItem(interactable);
        interpolator.SetTarget(canCurrentlyUseItem ? 1 : 0);
        currentInteractable = interactable;
    }
}
