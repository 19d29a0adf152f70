/*
 * Keeps two colour sets for a Selectable and its optional MenuComponent: the authored ones, used
 * for controller and keyboard input, and touch variants derived from them. Awake builds both sets
 * and applies the one matching the last binding source type. It then subscribes to binding source
 * changes and swaps the sets whenever input moves between touch and anything else.
 */
using InControl;
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Selectable))]
public class SelectableColorBlockSwitcher : MonoBehaviour
{
    /// <summary>
    /// Not serialized; it is built at runtime in Initialize from the Selectable's own colors.
    /// </summary>
    [Header("Touch Color Block")]
    private ColorBlock touchControlColorBlock;

    /// <summary>
    /// Color.clear is the "no override" marker, so an override of fully transparent black cannot be
    /// expressed.
    /// </summary>
    [SerializeField]
    private Color touchColorOverride = Color.clear;

    [Header("Touch Text Block")]
    private TextColorBlock touchTextColorBlock;

    private MenuComponent menuComponent;
    private ColorBlock controllerColorBlock;
    private TextColorBlock controllerTextColorBlock;
    private Selectable selectable;

    [Serializable]
    public struct TextColorBlock
    {
        public Color highlighted;

        public Color deselected;

        public Color disabled;

        /// <summary>
        /// White text at alpha 1 for highlighted, 0.8 for deselected and 0.4 for disabled.
        /// </summary>
        public static TextColorBlock GetDefault()
        {
            return new TextColorBlock
            {
                deselected = new Color(1, 1, 1, 0.8f),
                disabled = new Color(1, 1, 1, 0.4f),
                highlighted = new Color(1, 1, 1, 1)
            };
        }

        public static TextColorBlock FromMenuComponent(MenuComponent from)
        {
            return new TextColorBlock
            {
                highlighted = from.HighlightedTextColor,
                deselected = from.DeselectedTextColor,
                disabled = from.DisabledColor
            };
        }

        /// <summary>
        /// A null target is ignored. The text highlight is refreshed only when the component is
        /// active and enabled; otherwise only the stored colors change.
        /// </summary>
        public void Apply(MenuComponent toApply)
        {
            if (toApply == null)
            {
                return;
            }

            toApply.DeselectedTextColor = deselected;
            toApply.HighlightedTextColor = highlighted;
            toApply.DisabledColor = disabled;

            if (toApply.isActiveAndEnabled)
            {
                toApply.RefreshTextHighlight();
            }
        }
    }

    private void Initialize()
    {
        if ((selectable = GetComponent<Selectable>()) != null)
        {
            controllerColorBlock = selectable.colors;
            touchControlColorBlock = controllerColorBlock;
            // The touch block swaps the pressed and selected colors. Both reads come from
            // controllerColorBlock, so the second assignment does not see the value just written.
            touchControlColorBlock.pressedColor = controllerColorBlock.selectedColor;
            touchControlColorBlock.selectedColor = controllerColorBlock.pressedColor;

            // Apply Override only if not initial value
            if (touchColorOverride != Color.clear)
            {
                touchControlColorBlock.normalColor = touchColorOverride;
                touchControlColorBlock.disabledColor = touchColorOverride;
                touchControlColorBlock.highlightedColor = touchColorOverride;
                touchControlColorBlock.pressedColor = touchColorOverride;
                touchControlColorBlock.selectedColor = touchColorOverride;
            }
        }

        if ((menuComponent = GetComponent<MenuComponent>()) != null)
        {
            controllerTextColorBlock = TextColorBlock.FromMenuComponent(menuComponent);
            touchTextColorBlock = controllerTextColorBlock;
            // Under touch, deselected text uses the highlighted color, so text stays at full
            // highlight whether or not the item is selected.
            touchTextColorBlock.deselected = controllerTextColorBlock.highlighted;
        }
    }

    private void Awake()
    {
        Initialize();

        // Applies the right set straight away, so colors match the current input before any change
        // event arrives.
        OnUITypeSwitched(InputManager.LastBindingSourceType);
        InputManager.BindingSourceTypeChanged += OnUITypeSwitched;
    }

    /// <summary>
    /// Selectable is guaranteed by RequireComponent. menuComponent may be null, which Apply
    /// tolerates.
    /// </summary>
    private void OnUITypeSwitched(BindingSourceType type)
    {
        if (type == BindingSourceType.TouchBindingSource)
        {
            touchTextColorBlock.Apply(menuComponent);
            selectable.colors = touchControlColorBlock;
        }
        else
        {
            controllerTextColorBlock.Apply(menuComponent);
            selectable.colors = controllerColorBlock;
        }
    }
}
