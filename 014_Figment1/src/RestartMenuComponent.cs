/*
 * On each activation, the restart button is made usable and highlighted only when
 * SaveManager.CanRestart allows it. Setting IsInteractable also sets the Unity Button, so the two
 * always match.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class RestartMenuComponent : MenuComponent
{
        public Button button;

        protected override void OnActivate()
        {
                base.OnActivate();
                IsInteractable = SaveManager.CanRestart;
                SetTextHighlighted(SaveManager.CanRestart ? TextHighlight.Highlighted : TextHighlight.Deselected);
        }

        public override bool IsInteractable
        {
                get => base.IsInteractable;
                set
                {
                        base.IsInteractable = value;
                        button.interactable = value;
                }
        }
}
