/*
 * Wraps work that runs elsewhere in a result that callers can wait on, poll through IsCompleted,
 * or read through Result. The work itself is handed to ThreadManager to run on the Unity main
 * thread or on a pool thread. SemaphoreAsyncResult pairs a completion flag with a
 * ManualResetEvent. Its StartComplete methods give the scheduler a closure that runs the work,
 * logs any exception and then calls Complete, which raises the flag and signals the event on its
 * first call. InstantAsyncResult is complete from construction, and WaitResult waits and then
 * reads the value.
 */
using System;
using System.Threading;
using UnityEngine;

using ZaldeLix.LegacyManagers;

namespace ZaldeLix.Async
{
    /// <summary>
    /// Non-generic completion contract whose WaitOne overloads are all re-declared abstract, so
    /// each subclass supplies its own wait in place of the base WaitHandle one.
    /// </summary>
    public abstract class AsyncResult : WaitHandle, ICompletable
    {
        public abstract bool IsCompleted { get; }
        protected CompletableYieldInstruction yieldInstruction;

        public abstract override bool WaitOne();

        public abstract override bool WaitOne(int timeout);

        public abstract override bool WaitOne(int millisecondsTimeout, bool exitContext);

        public abstract override bool WaitOne(TimeSpan timeout);

        public abstract override bool WaitOne(TimeSpan timeout, bool exitContext);
    }

    /// <summary>
    /// Value-carrying form; only the untimed and millisecond WaitOne overloads are re-declared
    /// abstract here.
    /// </summary>
    public abstract class AsyncResult<T> : WaitHandle, ICompletable
    {
        public abstract bool IsCompleted { get; }
        public abstract T Result { get; }
        protected CompletableYieldInstruction yieldInstruction;

        public abstract override bool WaitOne();

        public abstract override bool WaitOne(int timeout);
    }

    public class CompletableYieldInstruction : CustomYieldInstruction
    {
        ICompletable completable;
        /// <summary>
        /// A coroutine yielding this instruction resumes on the first frame where the completable
        /// reports IsCompleted.
        /// </summary>
        public override bool keepWaiting { get { return !completable.IsCompleted; } }
    }

    public static class AsyncResultExtensions
    {
        /// <summary>
        /// Blocks the caller until completion, then reads Result. On SemaphoreAsyncResult&lt;T&gt;
        /// that is the value given to Complete, or default(T) when the work threw.
        /// </summary>
        public static T WaitResult<T>(this AsyncResult<T> result)
        {
            result.WaitOne();
            return result.Result;
        }
    }

    public class InstantAsyncResult<T> : AsyncResult<T>
    {
        /// <summary>
        /// Complete from construction, so both WaitOne overloads return true at once without
        /// blocking.
        /// </summary>
        public override bool IsCompleted { get { return true; } }

        T result;
        public override T Result { get { return result; } }

        public InstantAsyncResult(T result)
        {
            this.result = result;
        }

        public override bool WaitOne()
        {
            return true;
        }

        public override bool WaitOne(int timeout)
        {
            return true;
        }
    }

    public class SemaphoreAsyncResult : AsyncResult
    {
        /// <summary>
        /// isCompleted lets WaitOne skip the event once done; resetEvent starts unsignaled and is
        /// set by the first Complete call.
        /// </summary>
        bool isCompleted;
        ManualResetEvent resetEvent;

        public override bool IsCompleted { get { return isCompleted; } }

        public SemaphoreAsyncResult()
        {
            isCompleted = false;
            resetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Returns immediately. When called on the main thread outside the fixed step,
        /// ExecuteInMainThread runs the action inline, so the result comes back already complete.
        /// </summary>
        public static SemaphoreAsyncResult RunMainThread(Action action)
        {
            SemaphoreAsyncResult result = new SemaphoreAsyncResult();
            result.StartCompleteMainThread(action);
            return result;
        }

        /// <summary>
        /// Fast path: a completed result returns without waiting on the event; the other overloads
        /// repeat this check.
        /// </summary>
        public override bool WaitOne()
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne();
        }

        public override bool WaitOne(int timeout)
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne(timeout);
        }

        public override bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne(millisecondsTimeout, exitContext);
        }

        public override bool WaitOne(TimeSpan timeout)
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne(timeout);
        }

        public override bool WaitOne(TimeSpan timeout, bool exitContext)
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne(timeout, exitContext);
        }

        /// <summary>
        /// A repeat call returns false, so the first completion wins. The flag is raised before the
        /// event is set, so a woken waiter sees IsCompleted as true.
        /// </summary>
        public bool Complete()
        {
            if (IsCompleted)
                return false;

            isCompleted = true;
            return resetEvent.Set();
        }

        /// <summary>
        /// handler decides where the closure runs. The work is wrapped so that an exception is only
        /// logged and Complete still follows, so waiters are released even when the work fails.
        /// </summary>
        public void StartCompleteThread(Action work, Action<Action> handler)
        {
            handler(() =>
            {
                GetSafeComplete(work)();
                Complete();
            });
        }

        public void StartCompleteMainThread(Action work)
        {
            StartCompleteThread(work, ThreadManager.ExecuteInMainThread);
        }

        private static Action GetSafeComplete(Action work)
        {
            return () =>
            {
                try
                {
                    work();
                }
                catch (Exception e) { Debug.LogError(e); }
            };
        }
    }

    public class SemaphoreAsyncResult<T> : AsyncResult<T>
    {
        bool isCompleted;
        T result;
        ManualResetEvent resetEvent;

        public override bool IsCompleted { get { return isCompleted; } }
        /// <summary>
        /// Reads default(T) until completion, so only IsCompleted tells a pending result from a
        /// default value.
        /// </summary>
        public override T Result { get { return IsCompleted ? result : default(T); } }

        public SemaphoreAsyncResult()
        {
            isCompleted = false;
            resetEvent = new ManualResetEvent(false);
        }

        /// <summary>
        /// Runs action on a pool thread through ThreadManager.ExecuteInWorkThread and returns the
        /// pending result at once.
        /// </summary>
        public static SemaphoreAsyncResult<T> Run(Func<T> action)
        {
            SemaphoreAsyncResult<T> result = new SemaphoreAsyncResult<T>();
            result.StartCompleteWorkThread(action);

            return result;
        }

        public static SemaphoreAsyncResult<T> RunMainThread(Func<T> action)
        {
            SemaphoreAsyncResult<T> result = new SemaphoreAsyncResult<T>();
            result.StartCompleteMainThread(action);
            return result;
        }

        public override bool WaitOne()
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne();
        }

        public override bool WaitOne(int timeout)
        {
            if (IsCompleted)
                return true;

            return resetEvent.WaitOne(timeout);
        }

        public bool Complete(T result)
        {
            if (IsCompleted)
                return false;

            // The value is stored before the flag is raised, because Result returns this field
            // only once IsCompleted is true.
            this.result = result;
            isCompleted = true;
            return resetEvent.Set();
        }

        public void StartCompleteMainThread(Func<T> work)
        {
            StartCompleteThread(work, ThreadManager.ExecuteInMainThread);
        }

        public void StartCompleteWorkThread(Func<T> work)
        {
            StartCompleteThread(work, ThreadManager.ExecuteInWorkThread);
        }

        public void StartCompleteThread(Func<T> work, Action<Action> handler)
        {
            handler(() =>
            {
                Complete(GetSafeComplete(work)());
            });
        }

        /// <summary>
        /// On an exception the error is logged and default(T) becomes the result, so completion
        /// still happens.
        /// </summary>
        private static Func<T> GetSafeComplete(Func<T> work)
        {
            return () =>
            {
                try
                {
                    return work();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    return default(T);
                }
            };
        }
    }
}
