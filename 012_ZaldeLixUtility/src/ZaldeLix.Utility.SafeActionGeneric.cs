using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace ZaldeLix.Utility
{
    /// <summary>
    /// One-argument form of SafeAction. Its rules are the same, and a deferred Invoke stores the
    /// argument it was called with.
    /// </summary>
    public class SafeAction<T>
    {
        /// <summary>
        /// Created on first use through Subscribers, so an unused instance never allocates it.
        /// </summary>
        private List<Action<T>> _subscribers;
        private List<SafeActionQueueItem> _queue;

        /// <summary>
        /// True only while InvokeInternal is walking the handler list. Subscribe, Unsubscribe and
        /// Invoke check it to decide whether to queue.
        /// </summary>
        private bool IsInvoking { get; set; }

        private bool HasSubscribers => _subscribers != null && _subscribers.Count > 0;
        private bool HasQueuedItems => _queue != null && _queue.Count > 0;

        /// <summary>
        /// Returns a readonly list of all the current subscribers.
        /// </summary> 
        public ReadOnlyCollection<Action<T>> GetSubscribers()
        {
            // Wraps the live list rather than a copy, so later changes are visible through the
            // returned collection.
            return new ReadOnlyCollection<Action<T>>(Subscribers);
        }

        private List<Action<T>> Subscribers => _subscribers ?? (_subscribers = new List<Action<T>>());
        private List<SafeActionQueueItem> Queue => _queue ?? (_queue = new List<SafeActionQueueItem>());

        /// <summary>
        /// Reads the backing field directly so that reading the count never allocates the list.
        /// </summary>
        public int Count => HasSubscribers ? _subscribers.Count : 0;

        /// <summary>
        /// One deferred operation. The argument is captured when Invoke is called, so the replay
        /// passes the value from that moment rather than a later one.
        /// </summary>
        private struct SafeActionQueueItem
        {
            public SafeActionQueueItem(SafeActionQueueType type, Action<T> action = null, T parameter = default(T))
            {
                Type = type;
                Action = action;
                _parameter = parameter;
            }
            
            public SafeActionQueueType Type { get; }
            public Action<T> Action { get; }
            
            /// <summary>
            /// Only used by Invoke items. Subscribe and Unsubscribe items leave it at default(T).
            /// </summary>
            private readonly T _parameter;

            public void Invoke()
            {
                Action(_parameter);
            }
        }

        /// <summary>
        /// Returns the same instance so that "action += handler" keeps the field unchanged. A null
        /// left side yields null and the handler is ignored.
        /// </summary>
        public static SafeAction<T> operator +(SafeAction<T> a, Action<T> b)
        {
            a?.Subscribe(b);
            return a;
        }

        public static SafeAction<T> operator -(SafeAction<T> a, Action<T> b)
        {
            a?.Unsubscribe(b);
            return a;
        }

        /// <summary>
        /// Subscribes a handler to this action.
        /// </summary>
        /// <param name="handler">Handler you want to subscribe to this action.</param>
        public void Subscribe(Action<T> handler)
        {
            if (handler == null)
            {
                return;
            }
            // Changing the list mid-pass would alter what the running loop visits, so the
            // subscribe is deferred to the end of the pass.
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
        public void Unsubscribe(Action<T> handler)
        {
            if (handler == null)
            {
                return;
            }
            // Deferred like Subscribe. Queued operations replay in call order, so a subscribe
            // followed by an unsubscribe within one pass leaves the handler out.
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

            // Stable in-place compaction. Survivors slide down to writeIndex, so [dead, A, B]
            // becomes [A, B] with writeIndex 2.
            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T> handler = Subscribers[i];
                // Alive means static, a target that is not a UnityEngine.Object, or a target that
                // still exists. The cast selects Unity's overloaded comparison, under which a
                // destroyed object equals null.
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
                    if (i != writeIndex)
                    {
                        Subscribers[writeIndex] = handler;
                    }
                    writeIndex++;
                }
            }
            // Removing from the end means no element has to shift.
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
        /// <param name="parameter">Parameter you want to pass to all subscribers.</param>
        public void Invoke(T parameter)
        {
            if (IsInvoking)
            {
                // Queues InvokeInternal with the current argument. At replay IsInvoking is false,
                // so it fires straight away.
                Queue.Add(new SafeActionQueueItem(SafeActionQueueType.Invoke, InvokeInternal, parameter));
            }
            else
            {
                InvokeInternal(parameter);
            }
        }

        private void SubscribeInternal(Action<T> handler)
        {
            // Remove-then-Add prevents duplicates. Re-subscribing moves the handler to the end of
            // the call order.
            Subscribers.Remove(handler);
            Subscribers.Add(handler);
        }

        private void UnsubscribeInternal(Action<T> handler)
        {
            if (!HasSubscribers)
            {
                return;
            }
            
            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T> subscriber = Subscribers[i];
                // Equal delegates share both method and target. Matches are skipped, and dead
                // handlers are dropped during the same compaction.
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

        private void InvokeInternal(T parameter)
        {
            if (!HasSubscribers)
            {
                return;
            }

            // Set only after the empty check. With no subscribers nothing is queued, so nothing
            // needs draining.
            IsInvoking = true;

            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T> handler = Subscribers[i];
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
                    // Only live handlers are called. Dead ones are neither called nor written
                    // back, so firing also prunes.
                    try
                    {
                        handler(parameter);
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

            // Cleared before the replay so that queued subscribe, unsubscribe and invoke calls
            // take effect directly.
            IsInvoking = false;

            if (!HasQueuedItems)
            {
                return;
            }
            
            // Snapshot and clear first. A replayed Invoke drains anything it queues itself, and
            // this pass must not replay those items again.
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

    /// <summary>
    /// Two-argument form with the same deferral and pruning rules. A deferred Invoke keeps both
    /// arguments.
    /// </summary>
    public class SafeAction<T, TU>
    {
        private List<Action<T, TU>> _subscribers;
        private List<SafeActionQueueItem> _queue;

        private bool IsInvoking { get; set; }

        private bool HasSubscribers => _subscribers != null && _subscribers.Count > 0;
        private bool HasQueuedItems => _queue != null && _queue.Count > 0;

        /// <summary>
        /// Returns a readonly list of all the current subscribers.
        /// </summary> 
        public ReadOnlyCollection<Action<T, TU>> GetSubscribers()
        {
            return new ReadOnlyCollection<Action<T, TU>>(Subscribers);
        }

        private List<Action<T, TU>> Subscribers => _subscribers ?? (_subscribers = new List<Action<T, TU>>());
        private List<SafeActionQueueItem> Queue => _queue ?? (_queue = new List<SafeActionQueueItem>());

        /// <summary>
        /// Uses the field directly, so reading the count does not create the list.
        /// </summary>
        public int Count => HasSubscribers ? _subscribers.Count : 0;

        /// <summary>
        /// Both arguments are captured when Invoke is called. Subscribe and Unsubscribe items leave
        /// them at their defaults.
        /// </summary>
        private struct SafeActionQueueItem
        {
            public SafeActionQueueItem(SafeActionQueueType type, Action<T, TU> action = null, T firstParameter = default(T), TU secondParameter = default(TU))
            {
                Type = type;
                Action = action;
                _firstParameter = firstParameter;
                _secondParameter = secondParameter;
            }
            
            public SafeActionQueueType Type { get; }
            public Action<T, TU> Action { get; }
            
            private readonly T _firstParameter;
            private readonly TU _secondParameter;

            public void Invoke()
            {
                Action(_firstParameter, _secondParameter);
            }
        }

        /// <summary>
        /// Returns the same instance so that "+=" keeps the field. A null left side stays null and
        /// the handler is ignored.
        /// </summary>
        public static SafeAction<T, TU> operator +(SafeAction<T, TU> a, Action<T, TU> b)
        {
            a?.Subscribe(b);
            return a;
        }

        public static SafeAction<T, TU> operator -(SafeAction<T, TU> a, Action<T, TU> b)
        {
            a?.Unsubscribe(b);
            return a;
        }

        /// <summary>
        /// Subscribes a handler to this action.
        /// </summary>
        /// <param name="handler">Handler you want to subscribe to this action.</param>
        public void Subscribe(Action<T, TU> handler)
        {
            if (handler == null)
            {
                return;
            }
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
        public void Unsubscribe(Action<T, TU> handler)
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

            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T, TU> handler = Subscribers[i];
                // The cast to UnityEngine.Object makes != use Unity's overload, which reports
                // destroyed objects as null. Static handlers and targets that are not Unity
                // objects are always kept.
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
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
        public void Invoke(T firstParameter, TU secondParameter)
        {
            if (IsInvoking)
            {
                // Replayed after the current pass in call order, with the arguments given here.
                Queue.Add(new SafeActionQueueItem(SafeActionQueueType.Invoke, InvokeInternal, firstParameter, secondParameter));
            }
            else
            {
                InvokeInternal(firstParameter, secondParameter);
            }
        }

        private void SubscribeInternal(Action<T, TU> handler)
        {
            // Remove-then-Add: no duplicates, and re-subscribing moves the handler to the end.
            Subscribers.Remove(handler);
            Subscribers.Add(handler);
        }

        private void UnsubscribeInternal(Action<T, TU> handler)
        {
            if (!HasSubscribers)
            {
                return;
            }
            
            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T, TU> subscriber = Subscribers[i];
                // Every equal delegate is dropped, and dead handlers are removed in the same pass.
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

        private void InvokeInternal(T firstParameter, TU secondParameter)
        {
            if (!HasSubscribers)
            {
                return;
            }

            // Queuing starts here. With no subscribers the method has already returned.
            IsInvoking = true;

            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T, TU> handler = Subscribers[i];
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
                    try
                    {
                        handler(firstParameter, secondParameter);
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

            // Cleared before the replay so queued operations are applied rather than queued again.
            IsInvoking = false;

            if (!HasQueuedItems)
            {
                return;
            }
            
            // Copy and clear first, so items queued during a replayed Invoke are handled by that
            // nested pass only.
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
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
    
    /// <summary>
    /// Three-argument form with the same deferral and pruning rules. A deferred Invoke keeps all
    /// three arguments.
    /// </summary>
    public class SafeAction<T, TU, TV>
    {
        private List<Action<T, TU, TV>> _subscribers;
        private List<SafeActionQueueItem> _queue;

        private bool IsInvoking { get; set; }

        private bool HasSubscribers => _subscribers != null && _subscribers.Count > 0;
        private bool HasQueuedItems => _queue != null && _queue.Count > 0;

        /// <summary>
        /// Returns a readonly list of all the current subscribers.
        /// </summary> 
        public ReadOnlyCollection<Action<T, TU, TV>> GetSubscribers()
        {
            return new ReadOnlyCollection<Action<T, TU, TV>>(Subscribers);
        }

        private List<Action<T, TU, TV>> Subscribers => _subscribers ?? (_subscribers = new List<Action<T, TU, TV>>());
        private List<SafeActionQueueItem> Queue => _queue ?? (_queue = new List<SafeActionQueueItem>());

        /// <summary>
        /// Uses the field directly, so reading the count does not allocate.
        /// </summary>
        public int Count => HasSubscribers ? _subscribers.Count : 0;

        /// <summary>
        /// All three arguments are captured when Invoke is called and passed unchanged at replay.
        /// </summary>
        private struct SafeActionQueueItem
        {
            public SafeActionQueueItem(SafeActionQueueType type, Action<T, TU, TV> action = null, T firstParameter = default(T), TU secondParameter = default(TU), TV thirdParameter = default(TV))
            {
                Type = type;
                Action = action;
                _firstParameter = firstParameter;
                _secondParameter = secondParameter;
                _thirdParameter = thirdParameter;
            }
            
            public SafeActionQueueType Type { get; }
            public Action<T, TU, TV> Action { get; }
            
            private readonly T _firstParameter;
            private readonly TU _secondParameter;
            private readonly TV _thirdParameter;

            public void Invoke()
            {
                Action(_firstParameter, _secondParameter, _thirdParameter);
            }
        }

        /// <summary>
        /// Returns the same instance for "+=". A null left side stays null.
        /// </summary>
        public static SafeAction<T, TU, TV> operator +(SafeAction<T, TU, TV> a, Action<T, TU, TV> b)
        {
            a?.Subscribe(b);
            return a;
        }

        public static SafeAction<T, TU, TV> operator -(SafeAction<T, TU, TV> a, Action<T, TU, TV> b)
        {
            a?.Unsubscribe(b);
            return a;
        }

        /// <summary>
        /// Subscribes a handler to this action.
        /// </summary>
        /// <param name="handler">Handler you want to subscribe to this action.</param>
        public void Subscribe(Action<T, TU, TV> handler)
        {
            if (handler == null)
            {
                return;
            }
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
        public void Unsubscribe(Action<T, TU, TV> handler)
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

            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T, TU, TV> handler = Subscribers[i];
                // Static handlers, targets that are not Unity objects, and Unity objects that are
                // not yet destroyed are kept. The cast selects Unity's null comparison.
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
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
        public void Invoke(T firstParameter, TU secondParameter, TV thirdParameter)
        {
            if (IsInvoking)
            {
                // Deferred with its arguments and replayed after the current pass in call order.
                Queue.Add(new SafeActionQueueItem(SafeActionQueueType.Invoke, InvokeInternal, firstParameter, secondParameter, thirdParameter));
            }
            else
            {
                InvokeInternal(firstParameter, secondParameter, thirdParameter);
            }
        }

        private void SubscribeInternal(Action<T, TU, TV> handler)
        {
            // Remove-then-Add: no duplicates, and re-subscribing moves the handler to the end.
            Subscribers.Remove(handler);
            Subscribers.Add(handler);
        }

        private void UnsubscribeInternal(Action<T, TU, TV> handler)
        {
            if (!HasSubscribers)
            {
                return;
            }
            
            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T, TU, TV> subscriber = Subscribers[i];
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

        private void InvokeInternal(T firstParameter, TU secondParameter, TV thirdParameter)
        {
            if (!HasSubscribers)
            {
                return;
            }

            // Queuing starts here. Firing with no subscribers has already returned.
            IsInvoking = true;

            int writeIndex = 0;
            for (var i = 0; i < Subscribers.Count; i++) {
                Action<T, TU, TV> handler = Subscribers[i];
                if (handler.Method.IsStatic || !(handler.Target is UnityEngine.Object) || (UnityEngine.Object) handler.Target != null)
                {
                    try
                    {
                        handler(firstParameter, secondParameter, thirdParameter);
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

            IsInvoking = false;

            if (!HasQueuedItems)
            {
                return;
            }
            
            // Copy and clear first, so a replayed Invoke drains only what it queues itself.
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
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
    
    /// <summary>
    /// The kinds of operation a SafeAction may defer while it is firing.
    /// </summary>
    public enum SafeActionQueueType
    {
        Subscribe,
        Unsubscribe,
        Invoke
    }
}
