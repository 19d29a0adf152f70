// Stand-in for UnityEngine.Coroutine and the yield instructions (Unity engine): coroutines stepped by PlayerLoopRunner.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal enum Phase { Update, FixedUpdate, EndOfFrame }
		internal readonly MonoBehaviour m_Owner;
		internal readonly IEnumerator m_Root;
		internal string m_MethodName;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		object m_Wait;
		float m_WaitUntil;
		internal int m_LastStepFrame = -1;
		internal bool IsDone;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Root = routine; m_Stack.Push(routine); }

		internal Phase WaitPhase => m_Wait is WaitForEndOfFrame ? Phase.EndOfFrame : m_Wait is WaitForFixedUpdate ? Phase.FixedUpdate : Phase.Update;
		internal bool Ready()
		{
			switch (m_Wait)
			{
				case WaitForSeconds _: return Time.time >= m_WaitUntil;
				case Coroutine c: return c.IsDone;
				case AsyncOperation op: return op.isDone;
				// Yielding a Task here waits until the task completes. Unity's coroutine scheduler
				// does not recognise Task, so it would resume after one frame.
				case System.Threading.Tasks.Task t: return t.IsCompleted;
				default: return true;
			}
		}
		internal void Step()
		{
			m_LastStepFrame = Time.frameCount;
			m_Wait = null;
			while (!IsDone)
			{
				var top = m_Stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return; }
				if (IsDone) return;
				if (!moved) { m_Stack.Pop(); if (m_Stack.Count == 0) { Stop(); return; } continue; }
				var cur = top.Current;
				if (cur is IEnumerator nested) { m_Stack.Push(nested); continue; }
				m_Wait = cur;
				if (cur is WaitForSeconds w) m_WaitUntil = Time.time + w.m_Seconds;
				return;
			}
		}
		internal void Stop()
		{
			if (IsDone) return;
			IsDone = true;
			m_Owner?.m_Coroutines.Remove(this);
		}
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}
	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				bool wait = Time.realtimeSinceStartup < m_WaitUntil;
				if (!wait) m_WaitUntil = -1f;
				return wait;
			}
		}
		public override void Reset() => m_WaitUntil = -1f;
	}
	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => !m_Predicate();
	}
	public sealed partial class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting => m_Predicate();
	}

	public partial class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;
		Action<AsyncOperation> m_Completed;
		public bool isDone => m_IsDone;
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public event Action<AsyncOperation> completed
		{
			add { if (m_IsDone) value?.Invoke(this); else m_Completed += value; }
			remove => m_Completed -= value;
		}
		// Marks the operation finished (progress 1) and raises completed.
		internal void Complete() { if (m_IsDone) return; m_IsDone = true; progress = 1f; var c = m_Completed; m_Completed = null; c?.Invoke(this); }
	}
}
