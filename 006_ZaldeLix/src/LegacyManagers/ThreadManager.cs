/*
 * Lets any thread run actions on the Unity main thread by queuing them into per-phase queues,
 * which this singleton MonoBehaviour drains in Update, FixedUpdate and LateUpdate within a small
 * time budget per call. Work-thread actions go to the .NET ThreadPool. Instance finds or creates
 * the one component and initializes it, recording the main thread id that IsMainThread compares
 * against. Execute methods run an action inline when already on the main thread in the matching
 * phase, and otherwise enqueue a Task under that queue's lock. The Handle variants return a
 * ManualResetEvent that the Task sets after the action runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace ZaldeLix.LegacyManagers
{
    public class ThreadManager : MonoBehaviour
    {
        /// <summary>
        /// Queued unit of main-thread work holding the action, an optional callback and an optional
        /// event to signal.
        /// </summary>
        private struct Task
        {
            private Action task;
            private System.Action callback;
            private ManualResetEvent resetEvent;

            public Task(Action task, System.Action callback) : this(task, callback, null) { }

            public Task(Action task, System.Action callback, ManualResetEvent resetEvent)
            {
                this.task = task;
                this.callback = callback;
                this.resetEvent = resetEvent;
            }

            /// <summary>
            /// Runs the action, then sets the event, then runs the callback. Each call is guarded,
            /// so a throwing action still releases waiters and still lets the callback run. A
            /// thread blocked on the handle may resume before the callback finishes.
            /// </summary>
            public void PerformTask()
            {
                if (task != null)
                    try
                    {
                        task.Invoke();
                    }
                    catch (Exception e)
                    {
                        BedLog.LogError(this, $"Error performing task: {e}");
                    }

                if (resetEvent != null)
                    resetEvent.Set();

                if (callback != null)
                    try
                    {
                        callback.Invoke();
                    }
                    catch (Exception e)
                    {
                        BedLog.LogError(this, $"Error performing task: {e}");
                    }
            }

            public override string ToString()
            {
                return $"Task: {(task == null ? "Null" : task.Method.Name)} Callback: {(callback == null ? "Null" : callback.Method.Name)} Handle: {resetEvent != null}";
            }
        }

        /// <summary>
        /// Each per-call budget is 1/80 s, or 12.5 ms; in UPDATE_DURATION the *1000/1000 cancels to
        /// the same value.
        /// </summary>
        private const float UPDATE_DURATION = 1.0f / 80.0f * 1000.0f / 1000.0f;
        private const float FIXED_UPDATE_DURATION = 1.0f / 80.0f;
        private const float LATE_UPDATE_DURATION = 1.0f / 80.0f;
        private static ThreadManager instance = null;

        private static int processorCount;
        public static int ProcessorCount { get { return processorCount; } }

        public static bool HasInstance { get { return instance != null; } }

        /// <summary>
        /// Compares against the id recorded by Initialize, so it is only correct once Initialize
        /// has run on the main thread; reading it can also create the instance.
        /// </summary>
        public static bool IsMainThread { get { return Instance.mainThreadId == Thread.CurrentThread.ManagedThreadId; } }
        /// <summary>
        /// Inside FixedUpdate Unity reports Time.deltaTime as fixedDeltaTime, so the two being
        /// equal on the main thread is taken as being in the fixed step.
        /// </summary>
        private static bool IsFixedUpdate { get { return IsMainThread && Time.deltaTime == Time.fixedDeltaTime; } }

        public bool printDebug;

        public static ThreadManager Instance { get { EnsureExistence(); return instance; } }

        /// <summary>
        /// Reuses a ThreadManager already in the scene or adds one on a new GameObject, then
        /// initializes it; once an instance is set, later calls return at once.
        /// </summary>
        public static void EnsureExistence()
        {
            if (HasInstance) return;

            var instance = FindObjectOfType<ThreadManager>();
            if (instance == null)
            {
                var type = typeof(ThreadManager);
                instance = new GameObject(type.Name, type).GetComponent<ThreadManager>();
            }

            ThreadManager.instance = instance;
            instance.Initialize();
        }

        /// <summary>
        /// Handles a manager placed in the scene before Instance was used. A second manager
        /// destroys only its own component and leaves its GameObject.
        /// </summary>
        private void Start()
        {
            if (instance == null)
            {
                instance = this;
                Initialize();
            }
            else if (instance != this)
            {
                BedLog.LogWarning("Multiple Thread Managers in scene.");
                Destroy(this);
            }
        }

        private void Initialize()
        {
            processorCount = Math.Max(SystemInfo.processorCount, 1);

            // IsMainThread compares against this id, so Initialize must run on the main thread.
            mainThreadId = Thread.CurrentThread.ManagedThreadId;

            updateTasks = new Queue<Task>();
            fixedUpdateTasks = new Queue<Task>();
            lateUpdateTasks = new Queue<Task>();

            ThreadPool.SetMinThreads(4, 4);

            ThreadPool.QueueUserWorkItem((object o) => { });

            DontDestroyOnLoad(this.gameObject);
        }

        private void Update()
        {
            // Tasks keep being dequeued until this deadline, and at least one task runs per call
            // even if it takes longer.
            float endTime = Time.realtimeSinceStartup + UPDATE_DURATION;
            ProcessUpdateTasks(endTime);
        }

        private void FixedUpdate()
        {
            float endTime = Time.realtimeSinceStartup + FIXED_UPDATE_DURATION;
            ProcessFixedUpdateTasks(endTime);
        }

        private void LateUpdate()
        {
            float endTime = Time.realtimeSinceStartup + LATE_UPDATE_DURATION;
            ProcessLateUpdateTasks(endTime);
        }

        private List<Thread> threads = new List<Thread>();

        public static void PruneThreads()
        {
            Instance.PruneThreadsInternal();
        }

        public static void ExecuteInWorkThread(Action action)
        {
            Instance.ExecuteInWorkThreadInternal(action);
        }

        private void PruneThreadsInternal()
        {
            lock (threads)
                PruneThreads(threads);
        }

        /// <summary>
        /// A thread is tracked only when StartThread returns one, and finished entries are pruned
        /// before each add while the list's lock is held.
        /// </summary>
        private void ExecuteInWorkThreadInternal(Action action)
        {
            Thread thread = StartThread(action);
            if (thread != null)
                lock (threads)
                {
                    PruneThreads(threads);
                    threads.Add(thread);
                }
        }

        private static Thread StartThread(Action action)
        {
            ThreadPool.QueueUserWorkItem((object o) =>
            {
                action.Invoke();
            });
            return null;
        }

        public static void ExecuteInMainThread(Action action)
        {
            ExecuteInMainThread(action, null);
        }

        public static void ExecuteInMainThread(Action action, System.Action callback)
        {
            // Runs inline, with the callback right after, on the main thread outside the fixed
            // step. Called from any other thread, or during FixedUpdate, the task waits for the
            // next Update pass.
            if (IsMainThread && !IsFixedUpdate)
            {
                action.Invoke();
                if (callback != null)
                    callback.Invoke();
            }
            else
                Instance.EnqueueUpdateTask(new Task(action, callback));
        }

        public static WaitHandle ExecuteInMainThreadHandle(Action action, System.Action callback = null)
        {
            if (IsMainThread && !IsFixedUpdate)
            {
                action.Invoke();
                if (callback != null)
                    callback.Invoke();

                // The action has already run, so the handle is created signaled and waiting on it
                // returns at once.
                return new ManualResetEvent(true);
            }
            else
            {
                ManualResetEvent reset = new ManualResetEvent(false);

                Instance.EnqueueUpdateTask(new Task(action, callback, reset));
                return reset;
            }
        }

        public static void ExecuteInMainThreadFixedUpdate(Action action, System.Action callback = null)
        {
            // Inline only in the fixed step on the main thread; otherwise the task waits for the
            // next FixedUpdate.
            if (IsFixedUpdate)
            {
                action.Invoke();
                if (callback != null)
                    callback.Invoke();
            }
            else
                Instance.EnqueueFixedUpdateTask(new Task(action, callback));
        }

        public static WaitHandle ExecuteInMainThreadFixedUpdateHandle(Action action, System.Action callback = null)
        {
            if (IsFixedUpdate)
            {
                action.Invoke();
                if (callback != null)
                    callback.Invoke();
                return new ManualResetEvent(true);
            }
            else
            {
                ManualResetEvent reset = new ManualResetEvent(false);

                Instance.EnqueueFixedUpdateTask(new Task(action, callback, reset));
                return reset;
            }
        }

        /// <summary>
        /// Always queued, even from the main thread, so the action runs in a later LateUpdate pass
        /// rather than inline.
        /// </summary>
        public static void ExecuteInMainThreadLateUpdate(Action action, System.Action callback = null)
        {
            Instance.EnqueueLateUpdateTask(new Task(action, callback));
        }

        public static WaitHandle ExecuteInMainThreadLateUpdateHandle(Action action, System.Action callback = null)
        {
            ManualResetEvent reset = new ManualResetEvent(false);
            Instance.EnqueueLateUpdateTask(new Task(action, callback, reset));
            return reset;
        }

        /// <summary>
        /// Removes null, Stopped and Aborted entries and reports whether any went. The i-- after
        /// RemoveAt rechecks the entry that shifted into slot i: with [stopped, running], slot 0 is
        /// removed, i becomes -1 then 0, and the running thread is still checked.
        /// </summary>
        private static bool PruneThreads(List<Thread> threads)
        {
            bool changed = false;
            for (int i = 0; i < threads.Count; i++)
            {
                bool removing = false;
                if (threads[i] == null)
                {
                    removing = true;
                }
                else
                {
                    switch (threads[i].ThreadState)
                    {
                        case ThreadState.Stopped:
                        case ThreadState.Aborted:
                            removing = true;
                            break;
                        default:
                            break;
                    }
                }

                if (removing)
                {
                    threads.RemoveAt(i);
                    i--;
                    changed = true;
                }
            }
            return changed;
        }

        private int mainThreadId;

        /// <summary>
        /// One queue per Unity loop phase, each also used as its own lock and created in
        /// Initialize.
        /// </summary>
        private Queue<Task> updateTasks;
        private Queue<Task> fixedUpdateTasks;
        private Queue<Task> lateUpdateTasks;

        /// <summary>
        /// The empty check skips locking when idle. The lock stays held while tasks run, so other
        /// threads enqueueing wait for the batch to end, while a task on this thread can still
        /// enqueue because the lock is reentrant.
        /// </summary>
        private void ProcessUpdateTasks(float endTime)
        {
            if (updateTasks.Count < 1)
                return;

            lock (updateTasks)
                do
                {
                    Task task = updateTasks.Dequeue();
                    task.PerformTask();
                } while (updateTasks.Count > 0 && Time.realtimeSinceStartup < endTime);
        }

        /// <summary>
        /// Same loop for the fixed-step queue; a task running here that calls
        /// ExecuteInMainThreadFixedUpdate runs that action inline instead of enqueueing it.
        /// </summary>
        private void ProcessFixedUpdateTasks(float endTime)
        {
            if (fixedUpdateTasks.Count < 1)
                return;

            lock (fixedUpdateTasks)
                do
                {
                    Task task = fixedUpdateTasks.Dequeue();
                    task.PerformTask();
                } while (fixedUpdateTasks.Count > 0 && Time.realtimeSinceStartup < endTime);
        }

        /// <summary>
        /// A task queued here by a running LateUpdate task lands behind the current ones and may
        /// run in this same pass if time remains.
        /// </summary>
        private void ProcessLateUpdateTasks(float endTime)
        {
            if (lateUpdateTasks.Count < 1)
                return;

            lock (lateUpdateTasks)
                do
                {
                    Task task = lateUpdateTasks.Dequeue();
                    task.PerformTask();
                } while (lateUpdateTasks.Count > 0 && Time.realtimeSinceStartup < endTime);
        }

        private void EnqueueFixedUpdateTask(Task task)
        {
            lock (fixedUpdateTasks)
                fixedUpdateTasks.Enqueue(task);
        }

        private void EnqueueUpdateTask(Task task)
        {
            // The lock orders enqueues from different threads with each other and with the
            // draining loop, and printDebug adds a log line per queued task.
            lock (updateTasks)
            {
                if (printDebug)
                    BedLog.Log($"Update queueing {task}");

                updateTasks.Enqueue(task);
            }
        }

        private void EnqueueLateUpdateTask(Task task)
        {
            lock (lateUpdateTasks)
            {
                if (printDebug)
                    BedLog.Log($"Late update queueing {task}");

                lateUpdateTasks.Enqueue(task);
            }
        }

    }
}
