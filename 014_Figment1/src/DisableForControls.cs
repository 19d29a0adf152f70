using InControl;
using UnityEngine;

using IListExtensions = ListExtensions;

/// <summary>
/// Disables when using one or multiple control types
/// </summary>
public class DisableForControls : MonoBehaviour
{
    public bool invert;
    public BindingSourceType[] types;

    void Awake()
    {
        // The handler is never removed.
        InputManager.BindingSourceTypeChanged += OnBindingSourceTypeChanged;
        OnBindingSourceTypeChanged(InputManager.LastBindingSourceType);
    }

    void OnBindingSourceTypeChanged(BindingSourceType type)
    {
        bool state = false;

        // With several types the state is true when any of them equals the current one.
        foreach (var currType in types)
            state |= currType == type;

        // Not inverted, the object hides on a match; inverted, it shows only on a match.
        gameObject.SetActive(state ^ !invert);
    }
}
