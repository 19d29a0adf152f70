/*
 * Keeps a touch interaction button's icon and active state in step with the player's nearest
 * interactable. The nearest-object event, hooked after each save load, and the control's creation
 * event both run a full refresh of sprite, active state and cached values. Update also polls the
 * current interactable, swapping the sprite when its use title changes and switching the active
 * state when its usability changes.
 */
using InControl;
using UnityEngine;

[RequireComponent(typeof(TouchControlAnimator))]
[RequireComponent(typeof(TouchButtonControl))]
public class UpdateTouchInteractionIcon : MonoBehaviour
{
    [SerializeField]
    private InteractionIconData iconData;

    private Interactable currentInteractable;
    private Localization currentUseTitle;
    private bool canCurrentlyInteract;
    private TouchControlAnimator animator;
    private TouchControlEnabler controlEnabler;
    private TouchButtonControlNonAlloc button;

    private bool initialized;

    private void Start()
    {
        SaveManager.OnPostLoad += Initialize;
        button = GetComponent<TouchButtonControlNonAlloc>();
        animator = GetComponent<TouchControlAnimator>();
        controlEnabler = GetComponent<TouchControlEnabler>();
        button.OnControlCreated += OnControlCreated;
    }

    private void Update()
    {
        // Skips polling while the button is disabled, nothing is nearby or no player exists.
        if (!button.enabled || currentInteractable == null || !PlayerManager.PlayerManagerAndPlayerExists)
        {
            return;
        }

        // Compared as strings, so a different Localization with the same text keeps the current
        // sprite.
        if ((string)currentInteractable.UseTitle != (string)currentUseTitle)
        {
            SetSprite(currentInteractable);
            currentUseTitle = currentInteractable.UseTitle;
        }

        bool canUse = InteractionHintUtility.CanUse(currentInteractable);

        if (canUse != canCurrentlyInteract)
        {
            SetActive(canUse);
            canCurrentlyInteract = canUse;
        }
    }

    private void SetSprite(Interactable interactable)
    {
        // No interactable shows the generic prompt sprite.
        if (interactable == null)
        {
            // default prompt
            button.button.Sprite = iconData.GenericInteractionSprite;
            return;
        }

        Sprite sprite = iconData.GetInteractionSprite(interactable.UseTitle);
        button.button.Sprite = sprite;
    }

    private void SetActive(bool canUse)
    {
        // Becoming usable flashes the button and activates it; otherwise it only goes inactive.
        if (canUse)
        {
            animator.StartAnimating(TouchControlAnimationType.InteractionAvailableFlash, false);
            controlEnabler.SetState(TouchControlState.Active);
        }
        else
        {
            controlEnabler.SetState(TouchControlState.Inactive);
        }
    }

    private void OnControlCreated()
    {
        // Syncs the new control with whatever is nearest at creation time.
        if (PlayerManager.PlayerManagerAndPlayerExists)
        {
            OnNearestInteractableChanged(PlayerManager.Interact.NearestInteractable);
        }
    }

    private void Initialize()
    {
        // Hooked on each post-load, once the player's interaction component exists.
        PlayerManager.Interact.NearestObjectChanged += OnNearestInteractableChanged;
    }

    private void OnNearestInteractableChanged(Interactable interactable)
    {
        bool canUse = InteractionHintUtility.CanUse(interactable);
        SetSprite(interactable);
        SetActive(canUse);

        // A null interactable keeps the previous title, and currentInteractable becomes null, so
        // Update stops polling until the next change.
        if (interactable != null)
        {
            currentUseTitle = interactable.UseTitle;
        }

        canCurrentlyInteract = canUse;
        currentInteractable = interactable;
    }
}
