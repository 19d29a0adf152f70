/*
 * Sets the linked Useable's CanBeUsed to match this node's appearance state and ignores enable
 * changes.
 */
using UnityEngine;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;


public sealed class UseActivatable : ActivatableStateBehaviour
{
    public Useable interactable;

    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay)
    {
    }

    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled)
    {
        interactable.CanBeUsed = enabled;
    }
}
