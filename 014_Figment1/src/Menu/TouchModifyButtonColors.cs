/*
 * Makes a menu button show no state highlighting under touch input. While the last binding source
 * is touch, the Selectable's selected, pressed and highlighted colours all equal its normal
 * colour, and the MenuComponent's deselected text colour is swapped for its highlighted one. Awake
 * captures the original values, subscribes to binding-source changes and applies the current
 * source. Either component may be absent, and only the ones found are changed.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace Menu
{
    public class TouchModifyButtonColors : MonoBehaviour
    {
        BindingSourceType touchType = BindingSourceType.TouchBindingSource;

        ColorBlock originalColors;
        ColorBlock modifiedColors;

        Color idleTextColor;
        Color modifiedIdleTextColor;

        Selectable button;
        MenuComponent menuComponent;

        void Awake()
        {
            if (TryGetComponent<Selectable>(out button))
            {
                originalColors = button.colors;
                modifiedColors = originalColors;
                modifiedColors.selectedColor = modifiedColors.normalColor;
                modifiedColors.pressedColor = modifiedColors.normalColor;
                modifiedColors.highlightedColor = modifiedColors.normalColor;
            }

            if (TryGetComponent<MenuComponent>(out menuComponent))
            {
                idleTextColor = menuComponent.DeselectedTextColor;
                // Under touch, idle text takes the highlighted colour, so the text still reads as
                // active with no selection.
                modifiedIdleTextColor = menuComponent.HighlightedTextColor;
            }

            InputManager.BindingSourceTypeChanged += OnBindingSourceTypeChanged;
            // Applies the current source right away, so the colours are correct before any change
            // event arrives.
            OnBindingSourceTypeChanged(InputManager.LastBindingSourceType);
        }

        void OnBindingSourceTypeChanged(BindingSourceType type)
        {
            ColorBlock colors = type == touchType ? modifiedColors : originalColors;

            if (button != null)
            {
                button.colors = colors;
            }

            if (menuComponent != null)
            {
                menuComponent.DeselectedTextColor = type == touchType ? modifiedIdleTextColor : idleTextColor;
                menuComponent.RefreshTextHighlight();
            }
        }
    }
}
