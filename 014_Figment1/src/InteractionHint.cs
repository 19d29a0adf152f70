/*
 * Shows a hint for the player's nearest interactable. Each frame Update reads
 * PlayerManager.Interact.NearestInteractable and writes its localized title into the label. It
 * fades the hint in or out through the TInterpolator when the wish to show it changes. A language
 * change rewrites the label at once. Nothing runs while the player manager or player is missing.
 */
using ZaldeLix.Utility;
using TMPro;
using UnityEngine;
using Figment;

public class InteractionHint : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI interactionTitle;
    [SerializeField]
    private TInterpolator interpolator;

    private bool canCurrentlyInteract;
    private bool fadingIn;
    private bool fadingOut;
    private TimeValue fadeTimer;
    private float startAlpha;
    private float backgroundStartAlpha;

    private bool initialized;
    private Localization currentInteractTitle = LocalizationID.EMPTY;

    void Start ()
    {
        LocalizationManager.OnLanguageChanged += OnLanguageChanged;
    }

    void Update()
    {
        if (!PlayerManager.PlayerManagerAndPlayerExists)
        {
            return;
        }

        bool wantsToShow =
            PlayerManager.Interact.NearestInteractable != null &&
            PlayerManager.Interact.NearestInteractable.CanInteract;

        // The label is rewritten only when the nearest interactable's title differs from the one
        // stored at the end of the previous frame.
        if (PlayerManager.Interact.NearestInteractable != null &&
            PlayerManager.Interact.NearestInteractable.Title != currentInteractTitle)
        {
            interactionTitle.text = LocalizationManager.Get(PlayerManager.Interact.NearestInteractable.Title);
        }

        // The interpolator target is set only when visibility flips, not on every frame.
        if (!canCurrentlyInteract && wantsToShow)
        {
            interpolator.SetTarget(1f);
        }
        else if (canCurrentlyInteract && !wantsToShow)
        {
            interpolator.SetTarget(0f);
        }

        canCurrentlyInteract = wantsToShow;

        if (PlayerManager.Interact.NearestInteractable != null)
        {
            currentInteractTitle = PlayerManager.Interact.NearestInteractable.Title;
        }
        else
        {
            currentInteractTitle = LocalizationID.EMPTY;
        }
    }

    private void OnLanguageChanged()
    {
        if (PlayerManager.PlayerManagerAndPlayerExists)
        {
            Interactable interactable = PlayerManager.Interact.NearestInteractable;
            if (interactable != null)
            {
                interactionTitle.text = LocalizationManager.Get(interactable.Title);
            }
        }
    }
}
