/*
 * Shows one button hint for the menu Select action under a holder, and rebuilds it whenever the
 * last used input source type changes.
 */
using UnityEngine;

public class IntroButtonUI : MonoBehaviour {
    public Transform buttonHintHolder;

    private GameObject buttonHint;

    void Start() {
        InputManager.BindingSourceTypeChanged += (a) => SetButtonHint();

        SetButtonHint();
    }

    private void SetButtonHint() {
        var action = InputManager.MenuAction.Select;

        var sourceType = InputManager.LastBindingSourceType;

        // Touch input shows the hint for the Up action instead of Select.
        if (sourceType == InControl.BindingSourceType.TouchBindingSource) {
            action = InputManager.MenuAction.Up;
        }

        // The old hint is destroyed first, so only one hint sits under the holder at a time.
        if (buttonHint != null) {
            Destroy(buttonHint);
        }

        buttonHint = ButtonHintUtility.GetButtonHint(action,
                                                     sourceType,
                                                     ButtonHintUtility.PlaceHolderStrategy.PlaceHolder);
        buttonHint.transform.SetParent(buttonHintHolder, false);
    }
}
