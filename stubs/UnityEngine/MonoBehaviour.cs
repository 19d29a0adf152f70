// Stand-in for UnityEngine.MonoBehaviour (Unity engine): script messages found by reflection, coroutines and Invoke, driven by PlayerLoopRunner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_EnableCalled, m_Started;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		internal override void Activate()
		{
			if (!m_Awoken)
			{
				m_Awoken = true;
				PlayerLoopRunner.Register(this);
				Messages.Call(this, "Awake");
				if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
			}
			if (m_Enabled && !m_EnableCalled) { m_EnableCalled = true; Messages.Call(this, "OnEnable"); }
		}
		internal override void Deactivate(bool objectDeactivated)
		{
			if (m_EnableCalled) { m_EnableCalled = false; Messages.Call(this, "OnDisable"); }
			if (objectDeactivated) StopAllCoroutines();
		}
		internal override void OnDestroyed()
		{
			StopAllCoroutines();
			if (m_Awoken) Messages.Call(this, "OnDestroy");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_GameObject == null || !m_GameObject.activeInHierarchy || m_Destroyed)
			{ Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!"); return null; }
			var c = new Coroutine(this, routine);
			m_Coroutines.Add(c);
			PlayerLoopRunner.AddCoroutine(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			var r = Messages.Invoke(this, methodName, value == null ? null : new[] { value }, out _) as IEnumerator;
			if (r == null) { Debug.LogError($"Coroutine '{methodName}' couldn't be started!"); return null; }
			var c = StartCoroutine(r); if (c != null) c.m_MethodName = methodName; return c;
		}
		[Obsolete] public Coroutine StartCoroutine_Auto(IEnumerator routine) => StartCoroutine(routine);
		public void StopCoroutine(IEnumerator routine) { foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { routine?.Stop(); }
		public void StopCoroutine(string methodName) { foreach (var c in m_Coroutines.ToArray()) if (c.m_MethodName == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); }

		readonly Dictionary<string, List<Coroutine>> m_Invokes = new Dictionary<string, List<Coroutine>>();
		public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			// Invokes run as coroutines here, so StopAllCoroutines also cancels them, while in
			// Unity StopAllCoroutines leaves pending Invoke calls alone.
			var c = StartCoroutine(InvokeRoutine(methodName, time, repeatRate));
			if (c == null || c.IsDone) return;
			if (!m_Invokes.TryGetValue(methodName, out var l)) m_Invokes[methodName] = l = new List<Coroutine>();
			l.Add(c);
		}
		IEnumerator InvokeRoutine(string methodName, float time, float repeatRate)
		{
			yield return new WaitForSeconds(time);
			do { if (enabled) Messages.Call(this, methodName); if (repeatRate >= 0f) yield return new WaitForSeconds(repeatRate); } while (repeatRate >= 0f);
		}
		public void CancelInvoke() { foreach (var k in m_Invokes.Keys.ToArray()) CancelInvoke(k); }
		public void CancelInvoke(string methodName) { if (m_Invokes.Remove(methodName, out var l)) foreach (var c in l) c.Stop(); }
		public bool IsInvoking() => m_Invokes.Values.Any(l => l.Any(c => !c.IsDone));
		public bool IsInvoking(string methodName) => m_Invokes.TryGetValue(methodName, out var l) && l.Any(c => !c.IsDone);

		public static void print(object message) => Debug.Log(message);
	}

	// Finds and calls script messages (Awake, Update, ...) by name, public or private, up the class chain; logs what they throw.
	internal static class Messages
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();
		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			lock (s_Cache)
			{
				if (s_Cache.TryGetValue((type, name, argCount), out var m)) return m;
				for (var t = type; t != null && m == null; t = t.BaseType)
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == argCount && !mi.IsGenericMethodDefinition);
				return s_Cache[(type, name, argCount)] = m;
			}
		}
		internal static bool Has(object target, string name) => Find(target.GetType(), name, 0) != null;
		internal static object Invoke(object target, string name, object[] args, out bool found)
		{
			var m = Find(target.GetType(), name, args?.Length ?? 0);
			found = m != null;
			if (m == null) return null;
			try { return m.Invoke(m.IsStatic ? null : target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target as Object); return null; }
		}
		internal static void Call(object target, string name)
		{
			var r = Invoke(target, name, null, out _);
			if (r is IEnumerator e && target is MonoBehaviour mb && !mb.m_Destroyed && mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy) mb.StartCoroutine(e);
		}
		internal static bool TrySend(object target, string name, object value)
		{
			bool found;
			if (value != null) { Invoke(target, name, new[] { value }, out found); if (found) return true; }
			Invoke(target, name, null, out found);
			if (!found && value == null && Find(target.GetType(), name, 1) != null) { Invoke(target, name, new object[] { null }, out found); }
			return found;
		}
	}
}
