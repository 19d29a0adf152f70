/*
 * Bit-mask helpers for PlayerState values. IsAll and IsAny first OR their arguments into a single
 * mask and then test it against mask. AddState and RemoveState set or clear bits, and the array
 * helpers fold many masks into one. ChangeState swaps in a new main state and keeps only those
 * bits of the old mask that the static table allows alongside it. The static constructor fills
 * that table before any member of the class runs, so ChangeState can rely on it being present.
 */
using System.Collections.Generic;

public static class PlayerStateExtensions
{
    /// <summary>
    /// Maps each main state to the mask of states that may stay set when ChangeState switches to
    /// it; written once by the static constructor and only read afterwards.
    /// </summary>
    private static Dictionary<PlayerState, PlayerState> VALID_SUBSTATES;

    /// <summary>
    /// Folds state and every entry of states into one mask, then requires all of those bits to be
    /// set in mask. Example: mask Walking|Carrying tested with (Walking, Carrying) is true; adding
    /// Jumping makes it false. An empty params array reduces to the single-state overload.
    /// </summary>
    public static bool IsAll(this PlayerState mask, PlayerState state, params PlayerState[] states)
    {
        for (int i = 0; i < states.Length; ++i)
        {
            state |= states[i];
        }
        return mask.IsAll(state);
    }

    /// <summary>
    /// True when every bit of state is set in mask; state None has no bits, so this returns true
    /// for any mask.
    /// </summary>
    public static bool IsAll(this PlayerState mask, PlayerState state)
    {
        return (mask & state) == state;
    }

    /// <summary>
    /// The fixed-count overloads OR their arguments and defer to the single-state IsAny, so each is
    /// true when mask shares a bit with any argument.
    /// </summary>
    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1)
    {
        return mask.IsAny(state0 | state1);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2)
    {
        return mask.IsAny(state0 | state1 | state2);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3)
    {
        return mask.IsAny(state0 | state1 | state2 | state3);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4)
    {
        return mask.IsAny(state0 | state1 | state2 | state3 | state4);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4, PlayerState state5)
    {
        return mask.IsAny(state0 | state1 | state2 | state3 | state4 | state5);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4, PlayerState state5, PlayerState state6)
    {
        return mask.IsAny(state0 | state1 | state2 | state3 | state4 | state5 | state6);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4, PlayerState state5, PlayerState state6, PlayerState state7)
    {
        return mask.IsAny(state0 | state1 | state2 | state3 | state4 | state5 | state6 | state7);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4, PlayerState state5, PlayerState state6, PlayerState state7, PlayerState state8)
    {
        return mask.IsAny(state0 | state1 | state2 | state3 | state4 | state5 | state6 | state7 | state8);
    }

    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4, PlayerState state5, PlayerState state6, PlayerState state7, PlayerState state8, PlayerState state9)
    {
        return mask.IsAny(state0 | state1 | state2 | state3 | state4 | state5 | state6 | state7 | state8 | state9);
    }

    /// <summary>
    /// Checks the first ten states as one combined mask, then each extra state in turn, returning
    /// at the first overlap; the result is the same as OR-ing every argument and testing once.
    /// </summary>
    public static bool IsAny(this PlayerState mask, PlayerState state0, PlayerState state1, PlayerState state2, PlayerState state3, PlayerState state4, PlayerState state5, PlayerState state6, PlayerState state7, PlayerState state8, PlayerState state9, params PlayerState[] states)
    {
        if (mask.IsAny(state0 | state1 | state2 | state3 | state4 | state5 | state6 | state7 | state8 | state9))
            return true;
        for (int i = 0; i < states.Length; i++)
        {
            if (mask.IsAny(states[i]))
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when mask and state share at least one bit; state None always gives false.
    /// </summary>
    public static bool IsAny(this PlayerState mask, PlayerState state)
    {
        return (mask & state) != 0;
    }

    /// <summary>
    /// The result is mainState plus whichever bits of mask its table entry allows. Example: mask
    /// Walking|Carrying|Attacking changed to Walking gives Walking|Carrying, since Walking only
    /// keeps Carrying. mainState must be a key of the table; a combination such as Walking|Jumping
    /// is not a key, and the dictionary lookup then throws KeyNotFoundException.
    /// </summary>
    public static PlayerState ChangeState(this PlayerState mask, PlayerState mainState)
    {
        return mainState | (mask & VALID_SUBSTATES[mainState]);
    }

    public static PlayerState AddState(this PlayerState mask, PlayerState state)
    {
        return mask | state;
    }

    public static PlayerState RemoveState(this PlayerState mask, PlayerState state)
    {
        return mask & ~state;
    }

    /// <summary>
    /// An empty array gives None.
    /// </summary>
    public static PlayerState OrCombine(this PlayerState[] playerStates)
    {
        PlayerState combined = PlayerState.None;
        for (int i = 0; i < playerStates.Length; i++)
        {
            combined |= playerStates[i];
        }

        return combined;
    }

    /// <summary>
    /// Starts from All, so an empty array returns All; each entry can only clear bits from the
    /// running result.
    /// </summary>
    public static PlayerState AndCombine(this PlayerState[] playerStates)
    {
        PlayerState combined = PlayerState.All;
        for (int i = 0; i < playerStates.Length; i++)
        {
            combined &= playerStates[i];
        }

        return combined;
    }

    /// <summary>
    /// Runs once before the class is first used. Dictionary.Add throws on a repeated key, so each
    /// listed state must have a distinct value. Entries that map to None make ChangeState drop
    /// every other bit, and None maps to None so that changing to None clears the mask.
    /// </summary>
    static PlayerStateExtensions()
    {
        var validSubstates = new Dictionary<PlayerState, PlayerState>();
        validSubstates.Add(PlayerState.None, PlayerState.None);
        validSubstates.Add(PlayerState.Walking, PlayerState.Carrying);
        validSubstates.Add(PlayerState.Jumping, PlayerState.Walking | PlayerState.Waiting);
        validSubstates.Add(PlayerState.Carrying, PlayerState.None);
        validSubstates.Add(PlayerState.AutoWalking, PlayerState.None);
        validSubstates.Add(PlayerState.BezierWalking, PlayerState.None);
        validSubstates.Add(PlayerState.Attacking, PlayerState.Walking);
        validSubstates.Add(PlayerState.KnockedBack, PlayerState.None);
        // Waiting keeps more companion states than any other entry, so switching to Waiting
        // preserves, for example, an active Carrying or KnockedBack bit.
        validSubstates.Add(PlayerState.Waiting, PlayerState.Jumping | PlayerState.Carrying | PlayerState.AutoWalking | PlayerState.Attacking | PlayerState.KnockedBack | PlayerState.BezierWalking);
        validSubstates.Add(PlayerState.Interacting, PlayerState.None);
        validSubstates.Add(PlayerState.Dodging, PlayerState.Walking | PlayerState.Pushed);
        validSubstates.Add(PlayerState.Sliding, PlayerState.None);
        validSubstates.Add(PlayerState.Dying, PlayerState.None);
        validSubstates.Add(PlayerState.Pushed, PlayerState.Walking | PlayerState.Attacking | PlayerState.Waiting | PlayerState.Dodging);
        validSubstates.Add(PlayerState.All, PlayerState.All);
        VALID_SUBSTATES = validSubstates;
    }
}
