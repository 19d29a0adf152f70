// Stand-in for UnityEngine.Object (Unity engine): identity, names, "fake null", Instantiate/Destroy/Find over the stand-in's object registry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
	public enum FindObjectsSortMode { None, InstanceID }
	public enum FindObjectsInactive { Exclude, Include }

	public partial class Object
	{
		static int s_NextId;
		internal static readonly List<Object> s_Live = new List<Object>();
		internal int m_InstanceID;
		internal bool m_Destroyed, m_DestroyQueued, m_DontDestroyOnLoad;
		string m_Name = "";

		public Object() { m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId); lock (s_Live) s_Live.Add(this); }

		public string name { get => GetName(); set => SetName(value); }
		internal virtual string GetName() => m_Name;
		internal virtual void SetName(string v) => m_Name = v ?? "";
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => m_InstanceID;
		public override int GetHashCode() => m_InstanceID;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
		public override string ToString() => $"{name} ({GetType().FullName})";

		internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
		public static implicit operator bool(Object o) => IsAlive(o);
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (ReferenceEquals(a, null)) return !IsAlive(b);
			if (ReferenceEquals(b, null)) return !IsAlive(a);
			return false;
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		// Instantiate
		public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
		public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

		static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				// Copies every field, serialized or not, and shares referenced objects with the
				// original, whereas Unity clones such objects through serialization.
				var copy = (Object)original.MemberwiseClone();
				copy.InitCopy(); copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject so) so.SendLifecycle(true);
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var go = GameObject.CloneTree(srcGo, map);
			go.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
			var t = go.transform;
			if (parent != null) t.SetParent(parent, worldStays && pos == null);
			if (pos != null) { t.position = pos.Value; t.rotation = rot.Value; }
			GameObject.s_SuspendAwake--;
			if (go.activeInHierarchy) go.ActivationChanged(true);
			return original is GameObject ? go : map[original];
		}

		internal void InitCopy()
		{
			m_InstanceID = System.Threading.Interlocked.Increment(ref s_NextId);
			m_Destroyed = m_DestroyQueued = m_DontDestroyOnLoad = false;
			lock (s_Live) s_Live.Add(this);
		}

		// Copies what Unity would serialize (public or [SerializeField] fields), remapping references into the cloned hierarchy.
		static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
		{
			if (src is GameObject) return;
			if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
			for (var type = src.GetType(); type != null && type != typeof(Component) && type != typeof(Behaviour) && type != typeof(Object); type = type.BaseType)
			{
				if (type == typeof(MonoBehaviour) || type == typeof(Transform)) continue;
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
			}
		}
		static bool IsSerialized(FieldInfo f) => (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false);
		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Array a:
					var na = (Array)a.Clone();
					for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
					return na;
			}
			var t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || depth > 8) return v;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (System.Collections.IList)v; var nl = (System.Collections.IList)Activator.CreateInstance(t, src.Count);
				foreach (var e in src) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			// A value of a class without [Serializable], or a delegate, is given to the clone as
			// the same reference; Unity does not serialize such fields, so its clone does not
			// share them.
			if (!t.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(t)) return v;
			var copy = t.IsValueType ? v : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			for (var bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
				foreach (var f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(copy, t.IsValueType && !IsSerialized(f) ? f.GetValue(v) : CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}

		// Destroy
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj) || obj.m_DestroyQueued) return;
			PlayerLoopRunner.QueueDestroy(obj, Time.time + Math.Max(0f, t));
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored and anything alive is destroyed; Unity refuses to
		/// destroy assets unless this is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (IsAlive(obj)) obj.DestroyNow(); }
		public static void DestroyObject(Object obj) => Destroy(obj);

		internal virtual void DestroyNow() => MarkDestroyed();
		internal void MarkDestroyed() { m_Destroyed = true; lock (s_Live) s_Live.Remove(this); }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			// A child's whole hierarchy is kept by marking its root; Unity accepts only root
			// objects (or components on them) and warns otherwise.
			if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
			else if (target != null) target.m_DontDestroyOnLoad = true;
		}

		// Find
		internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
		{
			List<Object> snapshot; lock (s_Live) snapshot = s_Live.ToList();
			foreach (var o in snapshot)
			{
				if (o.m_Destroyed || !type.IsInstanceOfType(o)) continue;
				var go = o as GameObject ?? (o as Component)?.gameObject;
				if (go != null && !includeInactive && !go.activeInHierarchy) continue;
				if (o is Component && go == null) continue;
				yield return o;
			}
		}
		public static T FindObjectOfType<T>() where T : Object => (T)FindAll(typeof(T), false).FirstOrDefault();
		public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindAll(typeof(T), includeInactive).FirstOrDefault();
		public static Object FindObjectOfType(Type type) => FindAll(type, false).FirstOrDefault();
		public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
		public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
		public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();
		public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).ToArray();
		public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
		public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
		/// <summary>
		/// The sort mode is ignored, so results keep registry order even when InstanceID is asked
		/// for, unlike Unity, which sorts by instance ID then.
		/// </summary>
		public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>();
		public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);
	}
}
