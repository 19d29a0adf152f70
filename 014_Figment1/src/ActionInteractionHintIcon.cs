/*
 * Shows a hint icon for the player's nearest interactable object. The nearest-object event stores
 * the current interactable, picks the sprite from its use title and drives the interpolator toward
 * 1 when it can be used and toward 0 otherwise. On every Updater tick, UpdateIcon checks the title
 * and usability again and reacts only to changes.
 */
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.UI;

public class ActionInteractionHintIcon : MonoBehaviour
{
    [SerializeField] private InteractionIconData interactionIconData;
    [SerializeField] private Image image;

    private Interactable currentInteractable;
    private Localization currentUseTitle;
    private bool canCurrentlyInteract;
    [SerializeField] private TInterpolator interpolator;

    void Start()
    {
        if (PlayerManager.PlayerManagerAndPlayerExists)
        {
            PlayerManager.Interact.NearestObjectChanged += OnNearestInteractableChanged;
        }
        Updater.UpdateEvent += UpdateIcon;
    }

    private void UpdateIcon()
    {
        if (currentInteractable == null || !PlayerManager.PlayerManagerAndPlayerExists)
            return;
        // The sprite is fetched again only when the title's string form changes. The change
        // handler does not set currentUseTitle, so the first tick after a new interactable
        // compares against the earlier title.
        if ((string)currentInteractable.UseTitle != (string)currentUseTitle)
        {
            image.sprite = interactionIconData.GetInteractionSprite(currentInteractable.UseTitle);
            currentUseTitle = currentInteractable.UseTitle;
        }
        bool interactable = InteractionHintUtility.CanUse(currentInteractable);
        if (interactable != canCurrentlyInteract)
        {
            // The interpolator is touched only when usability flips. This path calls SetT, while
            // the change handler calls SetTarget.
            interpolator.SetT(interactable ? 1 : 0);
            canCurrentlyInteract = interactable;
        }
    }

    private void OnNearestInteractableChanged(Interactable interactable)
    {
        currentInteractable = interactable;
        if (currentInteractable == null)
        {
            interpolator.SetTarget(0);
            return;
        }
        canCurrentlyInteract = InteractionHintUtility.CanUse(currentInteractable);
        image.sprite = interactionIconData.GetInteractionSprite(interactable.UseTitle);
        interpolator.SetTarget(canCurrentlyInteract ? 1 : 0);
    }

    private void OnDestroy()
    {
        Updater.UpdateEvent -= UpdateIcon;
    }
}
