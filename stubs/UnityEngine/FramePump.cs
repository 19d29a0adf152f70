// Stand-in helper (no Unity counterpart): runs work handed over from other threads, and per-frame polls of pending
// operations (web requests, bundle and scene loads, remote settings), at the end of each player-loop frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class FramePump
	{
		static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
		static readonly List<Func<bool>> s_Polls = new List<Func<bool>>();

		static FramePump() { PlayerLoopRunner.FrameEnded += Run; }

		// Runs `action` on the main thread at the end of the current (or next) frame.
		public static void Post(Action action) => s_Posted.Enqueue(action);
		// Calls `step` once a frame, from the next frame end on, until it returns true.
		public static void Poll(Func<bool> step) => Post(() => s_Polls.Add(step));

		static void Run()
		{
			int n = s_Posted.Count;
			while (n-- > 0 && s_Posted.TryDequeue(out var a))
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			foreach (var p in s_Polls.ToArray())
			{
				bool done = true;
				try { done = p(); } catch (Exception e) { Debug.LogException(e); }
				if (done) s_Polls.Remove(p);
			}
		}
	}
}
