/*
 * Abstract base for objects the player can use. SetBeingUsed stores a break callback while the
 * object is in use and lets UpdateBeingUsed decide, by useType, whether BeingUsed changed. On a
 * change, it clears the player's Attacking state and calls HandleBeingUsedChanged.
 * BreakInteraction runs the stored callback once.
 */
using System;
using UnityEngine;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;


[RequireComponent(typeof(Interactable))]
public abstract class Useable : ErrorLessStateBehaviour, IEnableable
{
    public UseType useType;

    private Action breakCallback;

    public bool BeingUsed { get; private set; }

    public bool canBeUsed = true;

    protected abstract void HandleBeingUsedChanged();

    public void SetUseType(UseType type)
    {
        BreakInteraction();
        useType = type;
    }

    public virtual bool CanBeUsed
    {
        get { return canBeUsed; }
        set { canBeUsed = value; }
    }

    private void Awake()
    {
        BeingUsed = false;
    }

    public virtual void SetBeingUsed(bool beingUsed, Action breakCallback)
    {
        // The callback is kept only when use starts, so BreakInteraction does nothing after use
        // ends.
        this.breakCallback = beingUsed ? breakCallback : null;
        if (UpdateBeingUsed(beingUsed))
        {
            PlayerManager.RemoveState(PlayerState.Attacking);
            HandleBeingUsedChanged();
        }
    }

    protected virtual bool UpdateBeingUsed(bool beingUsed)
    {
        switch (useType)
        {
            case UseType.Use:
            case UseType.Push:
                if (BeingUsed != beingUsed)
                {
                    BeingUsed = beingUsed;
                    return true;
                }
                return false;
            default:
            // Pick, and any value not listed, reports only the start of use; a false request is
            // ignored and BeingUsed stays true.
            case UseType.Pick:
                if (beingUsed)
                {
                    BeingUsed = beingUsed;
                    return true;
                }
                return false;
        }
    }

    public void BreakInteraction()
    {
        if (breakCallback != null)
        {
            breakCallback();
            breakCallback = null;
        }
    }

    public override void SetState(IReader reader)
    {
        CanBeUsed = reader.ReadBoolean();
        // Only CanBeUsed is saved; a load resets BeingUsed to false.
        BeingUsed = false;
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(CanBeUsed);
    }

    public bool IsActive
    {
        get { return CanBeUsed; }
        set
        {
            // Deactivating while in use also breaks the interaction, after CanBeUsed is updated.
            var revertActivation = !value && BeingUsed;
            CanBeUsed = value;
            if (revertActivation)
            {
                BreakInteraction();
            }
        }
    }
}
