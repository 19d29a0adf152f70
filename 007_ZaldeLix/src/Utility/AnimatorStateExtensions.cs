/*
 * Extension methods that attach handlers to the AnimatorState behaviours of an animator, choosing
 * them by their state string. Each Add method scans every behaviour from GetBehaviours and
 * subscribes to all that match. It returns whether at least one matched, so false means no
 * behaviour carries that state name. Enter, exit and state machine events go through one switch
 * keyed by a private enum. Normalized-time listeners go straight to SubscribeNormalizedTime.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class AnimatorStateExtensions
    {
        /// <summary>
        /// Clears the event and normalized-time subscribers of every AnimatorState on the animator,
        /// whatever its state name.
        /// </summary>
        public static void RemoveStateListeners(this Animator animator)
        {
            var animatorStates = animator.GetBehaviours<AnimatorState>();
            foreach (var animatorState in animatorStates) animatorState.UnsubScribeAll();
        }

        public static bool AddStateEnterListener(this Animator animator, string state, Action handler)
        {
            return AddStateListener(animator, state, handler, StateEvent.Enter);
        }

        public static bool AddStateExitListener(this Animator animator, string state, Action handler)
        {
            return AddStateListener(animator, state, handler, StateEvent.Exit);
        }

        public static bool AddStateMachineEnterListener(this Animator animator, string state, Action handler)
        {
            return AddStateListener(animator, state, handler, StateEvent.MachineEnter);
        }

        public static bool AddStateMachineExitListener(this Animator animator, string state, Action handler)
        {
            return AddStateListener(animator, state, handler, StateEvent.MachineExit);
        }

        /// <summary>
        /// Unlike the event listeners, repeated calls here add the handler again, so it runs once
        /// per call when the threshold is crossed.
        /// </summary>
        public static bool AddStateNormalizedTimeListener(this Animator animator, string state, float normalizedTime,
            Action<string, float> handler)
        {
            var animatorStates = animator.GetBehaviours<AnimatorState>();
            var hasSubscribed = false;
            for (var i = 0; i < animatorStates.Length; i++)
            {
                var animatorState = animatorStates[i];
                // Several behaviours may share a state name, and each match gets the handler.
                if (animatorState.state != state) continue;
                animatorState.SubscribeNormalizedTime(normalizedTime, handler);
                hasSubscribed = true;
            }

            return hasSubscribed;
        }

        private static bool AddStateListener(Animator animator, string state, Action handler,
            StateEvent stateEvent)
        {
            var animatorStates = animator.GetBehaviours<AnimatorState>();
            var hasSubscribed = false;
            for (var i = 0; i < animatorStates.Length; i++)
            {
                if (animatorStates[i].state != state) continue;
                // AddStateEventListener returns false only for an enum value outside its four
                // cases, which leaves hasSubscribed unchanged.
                if (!AddStateEventListener(animatorStates[i], handler, stateEvent)) continue;
                hasSubscribed = true;
            }

            return hasSubscribed;
        }

        private static bool AddStateEventListener(AnimatorState animatorState, Action handler, StateEvent stateEvent)
        {
            switch (stateEvent)
            {
                case StateEvent.Enter:
                    // The handler is unsubscribed before it is subscribed, so repeating the same
                    // call replaces the earlier registration instead of stacking a second one, to
                    // the extent Unsubscribe removes a matching handler.
                    animatorState.StateEnter -= handler;
                    animatorState.StateEnter += handler;
                    break;
                case StateEvent.Exit:
                    animatorState.StateExit -= handler;
                    animatorState.StateExit += handler;
                    break;
                case StateEvent.MachineEnter:
                    animatorState.StateMachineEnter -= handler;
                    animatorState.StateMachineEnter += handler;
                    break;
                case StateEvent.MachineExit:
                    animatorState.StateMachineExit -= handler;
                    animatorState.StateMachineExit += handler;
                    break;
                default: return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first behaviour whose state matches, or null when none does.
        /// </summary>
        private static AnimatorState GetAnimatorState(Animator animator, string state)
        {
            var animatorStates = animator.GetBehaviours<AnimatorState>();
            for (var i = 0; i < animatorStates.Length; i++)
            {
                var animatorState = animatorStates[i];
                if (animatorState.state != state) continue;
                return animatorState;
            }

            return null;
        }

        /// <summary>
        /// Selects which of the four AnimatorState events AddStateEventListener subscribes to.
        /// </summary>
        private enum StateEvent
        {
            Enter,
            Exit,
            MachineEnter,
            MachineExit
        }
    }
}
