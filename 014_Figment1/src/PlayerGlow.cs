/*
 * Controls the player's glow through an interpolator that drives a material float. Glow sends the
 * interpolator toward 1, and leaving combat calls Glow. When the forward end is reached, or after
 * a save load, ActivateBaseGlow picks a resting level from how many tracked variables are above
 * zero and sends the target back to 0. Only the interpolator's state is saved and restored.
 */
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class PlayerGlow : ErrorLessStateBehaviour
{
    public TInterpolator interpolator;
    public MaterialFloatInterpolatee glowInterpolatee;
    public float[] baseGlowStages = new float[3];
    private Variable[] trackedVars = { Variable.PlagueDefeated, Variable.SpiderQueenDefeated };
    private PlayerHealth playerHealth;

    /// <summary>
    /// Looks the health component up from PlayerManager on first use and caches it.
    /// </summary>
    public PlayerHealth PlayerHealth
    {
        get
        {
            if (playerHealth == null)
            {
                playerHealth = PlayerManager.Health;
            }
            return playerHealth;
        }
    }

    public void ActivateBaseGlow()
    {
        // Counts the tracked variables that are set; with both set, the index is 2.
        var glowIndex = 0;
        for (int i = 0; i < trackedVars.Length; i++)
        {
            if (VariableManager.Get(trackedVars[i]) > 0)
            {
                glowIndex++;
            }
        }
        // Caps the index at the last stage, so a stages array shorter than the count of set
        // variables still yields a valid entry.
        glowIndex = glowIndex > baseGlowStages.Length - 1 ? baseGlowStages.Length - 1 : glowIndex;

        float baseGlow = baseGlowStages[glowIndex];
        // The chosen stage becomes the interpolatee's origin value before the target is set back
        // to 0.
        glowInterpolatee.originValue = baseGlow;

        interpolator.SetT(interpolator.T * 0.99f + Mathf.Epsilon);

        interpolator.SetTarget(0f);
    }

    protected override void Start()
    {
        base.Start();
        SaveManager.OnPostLoad += HandlePostLoad;
        interpolator.OnStateChanged += HandleInterpolatorStateChange;
        CombatManager.CombatChanged += HandleCombatChanged;
    }

    private void HandleCombatChanged(CombatChangedEventArgs eventArgs)
    {
        if (!eventArgs.InCombat)
        {
            Glow();
        }
    }

    private void HandlePostLoad()
    {
        ActivateBaseGlow();
    }

    private void HandleMaxHealthChanged(int obj)
    {
        ActivateBaseGlow();
    }

    private void HandleInterpolatorStateChange(TInterpolator changedInterpolator, TInterpolatorState state)
    {
        if (state == TInterpolatorState.ForwardReached)
        {
            ActivateBaseGlow();
        }
    }

    public void Glow()
    {
        interpolator.SetTarget(1f);
    }

    /// <summary>
    /// Save and load are handed to the interpolator, so the glow's progress is what persists.
    /// </summary>
    public override void SetState(IReader reader)
    {
        interpolator.SetState(reader);
    }

    public override void GetState(IWriter writer)
    {
        interpolator.GetState(writer);
    }
}
