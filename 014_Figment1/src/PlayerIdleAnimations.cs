/*
 * Plays random idle animations while the player is idle. Update watches PlayerManager.IsIdle,
 * schedules the next idle a random delay ahead, and sets the animator's idle-exit flag when idling
 * ends. When an idle is due, a state is picked. If it does not suit the sword's current sheath
 * state, the sword is toggled and waitState records which transition to wait for. The animator
 * listeners then start the idle once that sheath animation reaches its midpoint.
 */
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class PlayerIdleAnimations : MonoBehaviour
{
    public enum SheathWaitState
    {
        None = 0,
        Sheath,
        Unsheath
    }

    public float idleMinDelay = 5f;
    public float idleMaxDelay = 8f;
    public int idleStateCount = 3;
    [ReadOnly] public SheathWaitState waitState;
    public List<int> idleAnimationsUnsheathed;
    public List<int> idleAnimationsSheathed;
    /// <summary>
    /// Infinity means no idle is scheduled.
    /// </summary>
    private float nextIdle = float.PositiveInfinity;
    private int idleState;
    private bool isIdle;

    private void Awake()
    {
        // Gives the first UniqueRandom call a starting value to work from.
        idleState = Random.Range(0, idleStateCount);
    }

    private void Start()
    {
        isIdle = PlayerManager.IsIdle;
        if (isIdle)
        {
            nextIdle = GetIdleTime();
        }

        // Each listener watches its own sword state at half its length.
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("SwordUnsheathed", 0.5f, AnimHandleSwordUnsheathed);
        PlayerManager.ControlledAnimator.AddStateNormalizedTimeListener("SwordSheathed", 0.5f, AnimHandleSwordSheathed);
    }

    private void AnimHandleSwordSheathed(string stateName, float normalizedTime)
    {
        HandleSwordSheathState(SheathWaitState.Sheath);
    }

    private void AnimHandleSwordUnsheathed(string stateName, float normalizedTime)
    {
        HandleSwordSheathState(SheathWaitState.Unsheath);
    }

    private void HandleSwordSheathState(SheathWaitState state)
    {
        // Calls that do not match the awaited transition are ignored, so ordinary sheathing or
        // unsheathing does not start an idle.
        if (state == waitState)
        {
            // The next idle is rescheduled from the moment the delayed idle actually starts.
            nextIdle = GetIdleTime();
            TriggerIdleEnter();
            waitState = SheathWaitState.None;
        }
    }

    private float GetIdleTime()
    {
        return Time.time + Random.Range(idleMinDelay, idleMaxDelay);
    }

    private void Update()
    {
        var isIdle = PlayerManager.IsIdle;
        if (this.isIdle != isIdle)
        {
            // The exit flag is set when idling ends and cleared when it begins again.
            SetIdleExit(!isIdle);
            if (isIdle)
            {
                nextIdle = GetIdleTime();
            }
            else
            {
                nextIdle = float.PositiveInfinity;
            }
        }

        // Idle checks run only while nextIdle is finite, which means only while idle.
        if (Time.time >= nextIdle)
        {
            PrepareIdleTrigger();
            nextIdle = GetIdleTime();
        }
        this.isIdle = isIdle;
    }

    private void PrepareIdleTrigger()
    {
        var sword = PlayerManager.Sword;
        // The visible-sword branch draws from 0 up to idleStateCount; the other branch draws from
        // the sheathed list.
        if (sword.Visible)
        {
            idleState = MathUtility.UniqueRandom(idleState, idleStateCount);
        }
        else
        {
            idleState = RandomUtility.GetRandom(idleAnimationsSheathed);
        }
        // The idle plays at once if its id is in the list for the sword's current state; otherwise
        // the sword is toggled and the idle waits for the sheath listener.
        if (!sword.Sheathed && idleAnimationsUnsheathed.AOTContains(idleState) ||
            sword.Sheathed && idleAnimationsSheathed.AOTContains(idleState))
        {
            TriggerIdleEnter();
        }
        else
        {
            waitState = sword.Sheathed ? SheathWaitState.Unsheath : SheathWaitState.Sheath;
            PlayerManager.Sword.SetSheath(!sword.Sheathed);
        }
    }

    private void TriggerIdleEnter()
    {
        waitState = SheathWaitState.None;
        PlayerManager.Parameters.SetInt(PlayerAnimatorParameter.IdleState, idleState);
        PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.IdleEnter);
    }

    private void SetIdleExit(bool value)
    {
        PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.IdleExit, value);
        if (value)
        {
            // Clearing a pending IdleEnter trigger keeps a queued idle from playing after the
            // player has left idle.
            PlayerManager.Parameters.ResetTrigger(PlayerAnimatorParameter.IdleEnter);
        }
    }
}
