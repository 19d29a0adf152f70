/*
 * A state machine behaviour that passes Unity animator callbacks on to subscribers. Four
 * SafeAction lists back the enter and exit events. A separate list of normalized-time subscribers
 * is polled on every state update. Each callback does nothing outside play mode. previousTime is
 * reset to 0 on state entry and on state machine entry, then advanced after each poll, so a
 * threshold fires when normalized time first moves past it. On a looping state, normalizedTime
 * keeps growing past 1, so a threshold below 1 does not fire again on later loops until the state
 * is re-entered. OnDisable drops every subscriber, so listeners have to be added again afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Utility
{
    public class AnimatorState : StateMachineBehaviour
    {
        private readonly SafeAction stateEnter = new SafeAction();
        private readonly SafeAction stateExit = new SafeAction();
        private readonly SafeAction stateMachineEnter = new SafeAction();
        private readonly SafeAction stateMachineExit = new SafeAction();
        /// <summary>
        /// Matched by AnimatorStateExtensions against the state string callers pass, and handed to
        /// normalized-time callbacks as the sender.
        /// </summary>
        public string state;
        /// <summary>
        /// Created on the first subscription and set back to null by UnsubScribeAll, so null simply
        /// means there are no subscribers.
        /// </summary>
        private List<NormalizedTimeSubscriber> normalizedTimeSubscribers;
        /// <summary>
        /// Normalized time seen at the previous poll; it is the exclusive lower bound of the window
        /// that ShouldInvoke tests.
        /// </summary>
        private float previousTime;

        public event Action StateEnter
        {
            add => stateEnter.Subscribe(value);
            remove => stateEnter.Unsubscribe(value);
        }

        public event Action StateExit
        {
            add => stateExit.Subscribe(value);
            remove => stateExit.Unsubscribe(value);
        }

        public event Action StateMachineEnter
        {
            add => stateMachineEnter.Subscribe(value);
            remove => stateMachineEnter.Unsubscribe(value);
        }

        public event Action StateMachineExit
        {
            add => stateMachineExit.Subscribe(value);
            remove => stateMachineExit.Unsubscribe(value);
        }

        private void OnDisable()
        {
            // Skipped outside play mode, matching the isPlaying guard on every callback below.
            if (Application.isPlaying) UnsubScribeAll();
        }

        /// <summary>
        /// Duplicates are not filtered: subscribing the same callback at the same time twice makes
        /// it run twice.
        /// </summary>
        public void SubscribeNormalizedTime(float normalizedTime, Action<string, float> callback)
        {
            if (normalizedTimeSubscribers == null)
                normalizedTimeSubscribers = new List<NormalizedTimeSubscriber>();
            normalizedTimeSubscribers.Add(new NormalizedTimeSubscriber(normalizedTime, callback));
        }

        public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
            if (!Application.isPlaying) return;
            stateMachineEnter.Invoke();
            // Resetting to 0 lets every threshold above 0 fire again on the next pass. A threshold
            // of exactly 0 never fires, because ShouldInvoke needs time > previousTime.
            previousTime = 0;
        }

        public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
            if (!Application.isPlaying) return;
            stateMachineExit.Invoke();
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!Application.isPlaying) return;
            stateEnter.Invoke();
            previousTime = 0;
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!Application.isPlaying) return;
            if (normalizedTimeSubscribers != null && normalizedTimeSubscribers.Count > 0)
            {
                // Example: with previousTime 0.4 and normalizedTime 0.55, a subscriber at 0.5
                // fires (0.5 > 0.4 and 0.5 <= 0.55), while one at 0.4 does not.
                var normalizedTime = stateInfo.normalizedTime;
                for (var i = 0; i < normalizedTimeSubscribers.Count; i++)
                {
                    var subscriber = normalizedTimeSubscribers[i];
                    if (!subscriber.ShouldInvoke(previousTime, normalizedTime)) continue;
                    subscriber.Invoke(state);
                }

                // Updated only while subscribers exist; with none, previousTime keeps its last
                // value.
                previousTime = normalizedTime;
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!Application.isPlaying) return;
            stateExit.Invoke();
        }

        /// <summary>
        /// Also reached through AnimatorStateExtensions.RemoveStateListeners for every behaviour on
        /// an animator.
        /// </summary>
        public void UnsubScribeAll()
        {
            stateEnter.Clear();
            stateExit.Clear();
            stateMachineEnter.Clear();
            stateMachineExit.Clear();
            normalizedTimeSubscribers = null;
        }

        /// <summary>
        /// Pairs a normalized-time threshold with its callback. The Equals members compare
        /// threshold and callback together, or the callback alone.
        /// </summary>
        private class NormalizedTimeSubscriber : IEquatable<NormalizedTimeSubscriber>,
            IEquatable<Action<string, float>>
        {
            private readonly Action<string, float> callback;
            private readonly float time;

            public NormalizedTimeSubscriber(float time, Action<string, float> callback)
            {
                this.time = time;
                this.callback = callback;
            }

            public bool Equals(Action<string, float> other)
            {
                return Equals(this, other);
            }

            public bool Equals(NormalizedTimeSubscriber other)
            {
                return Equals(this, other);
            }

            /// <summary>
            /// Uses the half-open window (previousTime, currentTime]: a threshold on the lower edge
            /// was already handled by the previous poll.
            /// </summary>
            public bool ShouldInvoke(float previousTime, float currentTime)
            {
                return time > previousTime && time <= currentTime;
            }

            public void Invoke(string sender)
            {
                // The callback receives the threshold it subscribed at, not the current normalized
                // time.
                if (callback != null) callback(sender, time);
            }

            private static bool Equals(NormalizedTimeSubscriber a, NormalizedTimeSubscriber b)
            {
                return a.time == b.time && a.callback == b.callback;
            }

            private static bool Equals(NormalizedTimeSubscriber a, Action<string, float> b)
            {
                return a.callback == b;
            }
        }
    }
}
