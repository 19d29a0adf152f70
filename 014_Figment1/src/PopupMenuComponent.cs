/*
 * Shows a modal popup with up to two buttons. DoPopup fills in the text and buttons, subscribes
 * the caller's callback and drives the interpolator toward 1. TakeDecision drives it back to 0,
 * swaps out the callback set and invokes it once with the choice. Interpolator state changes
 * switch input on or off and deactivate the object once it is fully hidden. While the popup is
 * active, Update keeps the UI selection on one of the two buttons, restoring the last valid one
 * through a delayed coroutine.
 */
using System;
using System.Collections;
using ZaldeLix.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Figment;

public sealed class PopupMenuComponent : MonoBehaviour
{
        /// <summary>
        /// The Localization fields are the ones read at runtime; the hidden LocalizationID fields
        /// hold older values that RaisePopupMenuPingable.MigrateLocalization copies across.
        /// </summary>
        [Serializable]
        public struct PopupOptions
        {
                [LocalizationMigration("text")] public Localization LOCALIZATION_text;
                [LocalizationMigration("backText")] public Localization LOCALIZATION_backText;
                [LocalizationMigration("acceptText")] public Localization LOCALIZATION_acceptText;

                [HideInInspector] public LocalizationID text;
                [HideInInspector] public LocalizationID backText;
                [HideInInspector] public LocalizationID acceptText;
        }

        public UnityEvent onPopupEnter;
        public UnityEvent onPopupExit;

        public NavigationMenuComponent acceptNavigation;
        public NavigationMenuComponent backNavigation;

        public TextMeshProUGUI text;

        public Graphic blurGraphics;

        public CanvasGroup canvasGroup;

        public TInterpolator activationInterpolator;

        /// <summary>
        /// Holds only the callbacks of the popup currently shown; TakeDecision replaces it with a
        /// fresh instance.
        /// </summary>
        private SafeAction<bool> onDecisionTaken = new SafeAction<bool>();

        private bool active;

        /// <summary>
        /// The button that focus returns to when the selection drifts elsewhere, including to
        /// nothing.
        /// </summary>
        private GameObject lastValidSelection;

        private void Start()
        {
                // Subscribed once, so every later SetTarget call reaches
                // HandleInterpolationStateChange.
                activationInterpolator.OnStateChanged += HandleInterpolationStateChange;

                if (blurGraphics != null && blurGraphics.material != null)
                {
                        // Make the material a copy because we don't want to change the actual resource
                        blurGraphics.material = new Material(blurGraphics.material);
                }
        }

        private void Update()
        {
                if (active)
                {
                        var selection = EventSystem.current.currentSelectedGameObject;
                        // Only the two popup buttons count as valid; any other object or null
                        // starts a restore of lastValidSelection.
                        if (selection == acceptNavigation.gameObject || selection == backNavigation.gameObject)
                        {
                                lastValidSelection = selection;
                        }
                        else
                        {
                                SetSelection(lastValidSelection);
                        }
                }
        }

        public bool DoPopup(PopupOptions options, Action<bool> callback)
        {
                if (active)
                {
                        // A second request while a popup is showing is refused, and its callback
                        // is never subscribed or called.
                        return false;
                }

                // Input stays off until the interpolator reports forward movement; SetT(0) starts
                // the fade from fully hidden.
                canvasGroup.interactable = false;
                activationInterpolator.SetT(0);
                gameObject.SetActive(true);

                // A button whose label equals "EMPTY" is hidden, which allows a popup with only
                // one button.
                backNavigation.SetActive(options.LOCALIZATION_backText != "EMPTY", false);
                acceptNavigation.SetActive(options.LOCALIZATION_acceptText != "EMPTY", false);
                backNavigation.SetButtonText(options.LOCALIZATION_backText);
                acceptNavigation.SetButtonText(options.LOCALIZATION_acceptText);

                text.SetText(LocalizationManager.Get(options.LOCALIZATION_text));

                onDecisionTaken.Subscribe(callback);

                activationInterpolator.SetTarget(1);

                onPopupEnter.Invoke();

                // Initial focus goes to the back button when it is shown and to the accept button
                // otherwise.
                lastValidSelection = options.LOCALIZATION_backText != "EMPTY" ? backNavigation.gameObject : acceptNavigation.gameObject;
                SetSelection(lastValidSelection);
                // Set last, so Update only begins enforcing the selection once the buttons and
                // focus are set up.
                active = true;

                return true;
        }

        private void HandleInterpolationStateChange(TInterpolator interpolator, TInterpolatorState state)
        {
                // Input is enabled while moving forward and at the end; any backward movement
                // disables it at once, so the buttons cannot be pressed during the fade out.
                var enabled = state == TInterpolatorState.ForwardReached ||
                              state == TInterpolatorState.MovingForward;

                canvasGroup.interactable = enabled;
                canvasGroup.blocksRaycasts = enabled;

                if (state == TInterpolatorState.BackwardsReached)
                {
                        // The object is deactivated only after the fade out has fully finished.
                        gameObject.SetActive(false);
                }
        }

        public void TakeDecision(bool accept)
        {
                activationInterpolator.SetTarget(0);
                // The callback set is swapped out, and active is cleared, before invoking. A
                // callback can then call DoPopup again, and its new subscription lands in the
                // fresh set rather than the one cleared below.
                var decision = onDecisionTaken;
                onDecisionTaken = new SafeAction<bool>();

                onPopupExit.Invoke();
                active = false;
                backNavigation.SetActive(false, false);
                acceptNavigation.SetActive(false, false);

                decision.Invoke(accept);
                decision.Clear();
        }

        private void SetSelection(GameObject target)
        {
                // DoPopup activates the GameObject before the first call, because Unity coroutines
                // need an active object.
                StartCoroutine(SetSelectionInternal(target));
        }

        /// <summary>
        /// Three end-of-frame waits let layout and activation settle; clearing first forces a fresh
        /// select event even when target is already selected.
        /// </summary>
        private IEnumerator SetSelectionInternal(GameObject target)
        {
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                EventSystem.current.SetSelectedGameObject(null);
                EventSystem.current.SetSelectedGameObject(target);
        }
}
