// Stand-in for Unity's native player loop: the host loop of this stand-in. A host calls PlayerLoopRunner.RunFrame() once a frame
// (Start, FixedUpdate, Update, coroutines, queued async continuations, LateUpdate, end-of-frame coroutines, deferred Destroy).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public static class PlayerLoopRunner
	{
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> s_DestroyQueue = new List<(Object, float)>();
		static readonly Stopwatch s_FrameClock = Stopwatch.StartNew();
		static double s_LastFrameSeconds;
		static readonly MainThreadContext s_Context = new MainThreadContext();

		// True once Application.Quit was called; a host stops calling RunFrame then.
		public static bool QuitRequested { get; internal set; }
		// Raised at the end of every frame (after deferred destruction).
		public static event Action FrameEnded;

		// Makes the calling thread the main thread: async/await continuations posted there run inside RunFrame.
		// RunFrame calls it itself when the thread has no SynchronizationContext yet (a test runner's own is kept).
		public static void Install()
		{
			s_Context.m_MainThread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(s_Context);
		}

		// Runs one frame with deltaTime measured from the real clock (capped at Time.maximumDeltaTime).
		public static void RunFrame()
		{
			double now = s_FrameClock.Elapsed.TotalSeconds;
			float dt = Time.frameCount == 0 ? 0.02f : (float)(now - s_LastFrameSeconds);
			s_LastFrameSeconds = now;
			RunFrame(Math.Min(dt, Time.maximumDeltaTime));
		}
		// Runs `frames` frames (stopping early on Application.Quit); returns the number run.
		public static int RunFrames(int frames)
		{
			int n = 0;
			while (n < frames && !QuitRequested) { RunFrame(); n++; }
			return n;
		}

		// Runs one frame of `deltaTime` unscaled seconds.
		public static void RunFrame(float deltaTime)
		{
			if (SynchronizationContext.Current == null) Install();
			Time.BeginFrame(deltaTime);
			foreach (var b in Snapshot()) if (b.m_EnableCalled && !b.m_Started && !b.m_Destroyed) { b.m_Started = true; Messages.Call(b, "Start"); }
			Time.inFixedTimeStep = true;
			foreach (var b in Snapshot()) if (Live(b)) Messages.Invoke(b, "FixedUpdate", null, out _);
			Time.inFixedTimeStep = false;
			StepCoroutines(Coroutine.Phase.FixedUpdate);
			foreach (var b in Snapshot()) if (Live(b)) Messages.Invoke(b, "Update", null, out _);
			StepCoroutines(Coroutine.Phase.Update);
			s_Context.RunPending();
			foreach (var b in Snapshot()) if (Live(b)) Messages.Invoke(b, "LateUpdate", null, out _);
			ProcessDestroyQueue();
			StepCoroutines(Coroutine.Phase.EndOfFrame);
			s_Context.RunPending();
			FrameEnded?.Invoke();
		}

		static bool Live(MonoBehaviour b) => b.m_EnableCalled && b.m_Started && !b.m_Destroyed;
		static MonoBehaviour[] Snapshot()
		{
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			return s_Behaviours.ToArray();
		}
		internal static void Register(MonoBehaviour b) => s_Behaviours.Add(b);
		internal static void AddCoroutine(Coroutine c) => s_Coroutines.Add(c);

		static void StepCoroutines(Coroutine.Phase phase)
		{
			s_Coroutines.RemoveAll(c => c.IsDone);
			foreach (var c in s_Coroutines.ToArray())
			{
				if (c.IsDone || c.WaitPhase != phase || (phase != Coroutine.Phase.EndOfFrame && c.m_LastStepFrame == Time.frameCount)) continue;
				if (c.m_Owner == null || !c.m_Owner.m_GameObject.activeInHierarchy) { c.Stop(); continue; }
				if (c.Ready()) c.Step();
			}
		}

		internal static void QueueDestroy(Object obj, float time)
		{
			if (time <= Time.time) obj.m_DestroyQueued = true;
			s_DestroyQueue.Add((obj, time));
		}
		static void ProcessDestroyQueue()
		{
			var due = s_DestroyQueue.Where(d => d.time <= Time.time).ToList();
			s_DestroyQueue.RemoveAll(d => d.time <= Time.time);
			foreach (var d in due) if (Object.IsAlive(d.obj)) d.obj.DestroyNow();
		}

		// Destroys every live GameObject not marked DontDestroyOnLoad (used when a scene is replaced).
		public static void DestroySceneObjects()
		{
			foreach (var go in Object.FindAll(typeof(GameObject), true).Cast<GameObject>().Where(g => g.transform.parent == null && !g.m_DontDestroyOnLoad).ToList())
				if (Object.IsAlive(go)) go.DestroyNow();
		}

		internal static void Quit()
		{
			if (QuitRequested) return;
			QuitRequested = true;
			foreach (var b in Snapshot()) if (!b.m_Destroyed) Messages.Invoke(b, "OnApplicationQuit", null, out _);
		}

		// Returns the runner to a clean state (no objects, time 0); for hosts and tests that start over.
		public static void Reset()
		{
			foreach (var go in Object.FindAll(typeof(GameObject), true).Cast<GameObject>().Where(g => g.transform.parent == null).ToList())
				if (Object.IsAlive(go)) go.DestroyNow();
			s_Behaviours.Clear(); s_Coroutines.Clear(); s_DestroyQueue.Clear();
			QuitRequested = false;
			Time.ResetClock();
		}

		sealed class MainThreadContext : SynchronizationContext
		{
			internal Thread m_MainThread;
			readonly ConcurrentQueue<(SendOrPostCallback, object)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
			public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));
			public override void Send(SendOrPostCallback d, object state)
			{
				if (Thread.CurrentThread == m_MainThread) { d(state); return; }
				using (var done = new ManualResetEventSlim())
				{
					Post(s => { try { d(s); } finally { done.Set(); } }, state);
					done.Wait();
				}
			}
			public override SynchronizationContext CreateCopy() => this;
			internal void RunPending()
			{
				int n = m_Queue.Count;
				while (n-- > 0 && m_Queue.TryDequeue(out var item))
				{
					try { item.Item1(item.Item2); }
					catch (Exception e) { Debug.LogException(e); }
				}
			}
		}
	}
}
