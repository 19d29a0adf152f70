using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ZaldeLix.Utility
{
    /// <summary>
    /// Event holder for parameterless handlers. While it is firing, Subscribe, Unsubscribe and
    /// Invoke calls are recorded in a queue and replayed in call order once the pass ends. Handlers
    /// whose target is a destroyed UnityEngine.Object are skipped and removed.
    /// </summary>
    public class SafeAction
    {
        /// <summary>
        /// Created on first use through Subscribers, so an action that is never subscribed to
        /// allocates no list.
        /// </summary>
        private List<Action> _subscribers;
        private List<SafeActionQueueItem> _queue;

        /// <summary>
        /// True only while InvokeInternal is walking the handler list. Subscribe, Unsubscribe and
        /// Invoke check it to decide whether to queue instead of acting at once.
        /// </summary>
        private bool IsInvoking { get; set; }

        private bool HasSubscribers => _subscribers != null && _subscribers.Count > 0;
        private bool HasQueuedItems => _queue != null && _queue.Count > 0;

        /// <summary>
        /// Returns a readonly list of all the current subscribers.
        /// </summary> 
        public ReadOnlyCollection<Action> GetSubscribers()
        {
            // Wraps the live list rather than a snapshot, so later subscribes and removals show
            // through the returned collection.
            return new ReadOnlyCollection<Action>(Subscribers);
        }

        /// <summary>
        /// Reads the backing field directly so that asking for the count never allocates the list.
        /// </summary>
        public int Count => HasSubscribers ? _subscribers.Count : 0;

        private List<Action> Subscribers => _subscribers ?? (_subscribers = new List<Action>());
        private List<SafeActionQueueItem> Queue => _queue ?? (_queue = new List<SafeActionQueueItem>());

        /// <summary>
        /// One deferred operation, recorded in call order. For Invoke items, Action holds
        /// InvokeInternal itself.
        /// </summary>
        private struct SafeActionQueueItem
        {
            public SafeActionQueueItem(SafeActionQueueType type, Action action = null)
            {
                Type = type;
                Action = action;
            }
            
            public SafeActionQueueType Type { get; }
            public Action Action { get; }

            public void Invoke()
            {
                Action();
            }
        }

        /// <summary>
        /// Returns the same instance so that "action += handler" keeps the field pointing at it. A
        /// null left side stays null and the handler is dropped.
        /// </summary>
        public static SafeAction operator +(SafeAction a, Action b)
        {
            a?.Subscribe(b);
            return a;
        }

        public static SafeAction operator -(SafeAction a, Action b)
        {
            a?.Unsubscribe(b);
            return a;
        }

        /// <summary>
        /// Subscribes a handler to this action.
        /// </summary>
        /// <param name="handler">Handler you want to subscribe to this action.</param>
        public void Subscribe(Action handler)
        {
            if (handler == null)
            {
                return;
            }
            // Adding to the list mid-pass would change what the running loop visits, so the
            // subscribe waits until the pass ends.
            if (IsInvoking)
            {
                Queue.Add(new SafeActionQueueItem(SafeActionQueueType.Subscribe, handler));
                return;
            }
            SubscribeInternal(handler);
        }

        /// <summary>
        /// Unsubscribes a handler from this action.
        /// </summary>
        /// <param name="handler">Handler you want to unsubscribe from this action.</param>
        public void Unsubscribe(Action handler)
        {
            if (handler == null)
            {
                return;
            }
            if (IsInvoking)
            {
                Queue.Add(new SafeActionQueueItem(SafeActionQueueType.Unsubscribe, handler));
                return;
            }
            UnsubscribeInternal(handler);
        }

        /// <summary>
        /// Search for any subscribers that have been destroyed without unsubscribing and remove them. Similarly do any for subscribers that have been set to destroy.
        /// 
        /// Note that this could be a computationally expensive operation and should be used sparingly especially with large amounts of subscribers or frequent calls.
        /// This function is slower for Non-Static methods so if you have an option only use this function for Static methods.
        /// </summary>
        [Obsolete("Collect() is deprecated, please use Prune() instead.")]
        public void Collect()
        {
            Prune();
        }

        /// <summary>
        /// Search for any subscribers that have been destroyed without unsubscribing and remove them. Similarly do any for subscribers that have been set to destroy.
        /// 
        /// Note that this could be a computationally expensive operation and should be used sparingly especially with large amounts of subscribers or frequent calls.
        /// This function is slower for Non-Static methods so if you have an option only use this function for Static methods.
        /// </summary>
        public void Prune()
        {
            if (!HasSubscribers)
            {
                return;
            }

            // Compacts in place and keeps order. For example, [A, dead, B] becomes [A, B] with
            // writeIndex 2, and then the trailing slot is removed.
            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action handler = Subscribers[i];
                // A handler counts as alive if it is static, its target is not a
                // UnityEngine.Object, or the target still exists. The cast makes the comparison
                // use Unity's overloaded ==, so a destroyed object compares equal to null even
                // though the reference is set.
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
                    if (i != writeIndex)
                    {
                        Subscribers[writeIndex] = handler;
                    }
                    writeIndex++;
                }
            }
            // Trims from the end so each RemoveAt shifts nothing.
            for (var i = Subscribers.Count - 1; i >= writeIndex; i--) {
                Subscribers.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes all subscribers from this action.
        /// </summary>
        public void Clear() {
            if (!HasSubscribers)
            {
                return;
            }
            Subscribers.Clear();
        }

        /// <summary>
        /// Calls all subscribers.
        /// </summary>
        public void Invoke()
        {
            if (IsInvoking)
            {
                // Queues InvokeInternal rather than Invoke. On replay IsInvoking is already false,
                // so the nested pass runs immediately.
                Queue.Add(new SafeActionQueueItem(SafeActionQueueType.Invoke, InvokeInternal));
            }
            else
            {
                InvokeInternal();
            }
        }

        private void SubscribeInternal(Action handler)
        {
            // Remove-then-Add keeps the list free of duplicates. Subscribing an existing handler
            // again moves it to the end of the call order instead of calling it twice.
            Subscribers.Remove(handler);
            Subscribers.Add(handler);
        }

        private void UnsubscribeInternal(Action handler)
        {
            if (!HasSubscribers)
            {
                return;
            }
            
            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action subscriber = Subscribers[i];
                // Delegate equality matches the same method on the same target. Every match is
                // dropped, and dead handlers are removed in the same pass.
                if (subscriber == handler)
                {
                    continue;
                }
                if (subscriber.Method.IsStatic || !(subscriber.Target is UnityEngine.Object) || (UnityEngine.Object) subscriber.Target != null)
                {
                    if (i != writeIndex)
                    {
                        Subscribers[writeIndex] = subscriber;
                    }
                    writeIndex++;
                }
            }
            for (var i = Subscribers.Count - 1; i >= writeIndex; i--) {
                Subscribers.RemoveAt(i);
            }
        }

        private void InvokeInternal()
        {
            if (!HasSubscribers)
            {
                return;
            }

            // Set only after the empty check. Firing with no subscribers leaves the flag false and
            // replays nothing.
            IsInvoking = true;

            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action handler = Subscribers[i];
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
                    // Dead handlers are not called and are left out of the compaction, so this one
                    // pass both fires and prunes.
                    try
                    {
                        handler();
                    }
                    catch
                    {
                        Subscribers.RemoveRange(writeIndex, i - writeIndex);
                        IsInvoking = false;
                        throw;
                    }
                    
                    if (i != writeIndex)
                    {
                        Subscribers[writeIndex] = handler;
                    }
                    writeIndex++;
                }
            }
            for (var i = Subscribers.Count - 1; i >= writeIndex; i--) {
                Subscribers.RemoveAt(i);
            }

            // Cleared before the replay so that queued operations apply directly instead of being
            // queued again.
            IsInvoking = false;

            if (!HasQueuedItems)
            {
                return;
            }
            
            // The queue is copied and emptied first. A replayed Invoke runs its own
            // InvokeInternal, which drains whatever it queues, and this pass must not replay those
            // items a second time.
            SafeActionQueueItem[] queuedItems = Queue.ToArray();
            Queue.Clear();
            foreach (SafeActionQueueItem item in queuedItems)
            {
                switch (item.Type) {
                    case SafeActionQueueType.Subscribe:
                        SubscribeInternal(item.Action);
                        break;
                    case SafeActionQueueType.Unsubscribe:
                        UnsubscribeInternal(item.Action);
                        break;
                    case SafeActionQueueType.Invoke:
                        item.Invoke();
                        break;
                    default:
                        // Only the three SafeActionQueueType values are ever queued, so this
                        // branch is not expected to be reached.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
