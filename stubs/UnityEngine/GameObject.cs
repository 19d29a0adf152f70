// Stand-in for UnityEngine.GameObject (Unity engine): component container with active state, tags, Find and SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public sealed partial class GameObject : Object
	{
		internal static int s_SuspendAwake;
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, Type.EmptyTypes) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			m_Transform = new Transform { m_GameObject = this };
			m_Components.Add(m_Transform);
			foreach (var t in components ?? Type.EmptyTypes) AddComponent(t);
		}

		public Transform transform => m_Transform;
		// The scene that was active when the object was made (Unity moves DontDestroyOnLoad roots to a scene of their own; not kept here).
		internal readonly SceneManagement.Scene m_Scene = SceneManagement.SceneManager.GetActiveScene();
		public SceneManagement.Scene scene => m_Scene;
		public GameObject gameObject => this;
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored as given. Unity accepts only layers 0 to 31 and logs an error
		/// otherwise.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }
		/// <summary>
		/// A plain string comparison, so an undefined tag just gives false. Unity logs an error
		/// when the tag is not defined in the tag manager.
		/// </summary>
		public bool CompareTag(string tag) => this.tag == tag;
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);
		[Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			if (was != activeInHierarchy) ActivationChanged(!was);
		}

		internal void ActivationChanged(bool nowActive)
		{
			if (s_SuspendAwake > 0) return;
			foreach (var c in m_Components.ToArray())
			{
				if (c.m_Destroyed || c.m_GameObject != this) continue;
				if (nowActive) { if (!activeInHierarchy) return; c.Activate(); }
				else c.Deactivate(true);
			}
			foreach (var child in m_Transform.m_Children.ToArray())
				if (child.gameObject.m_ActiveSelf) child.gameObject.ActivationChanged(nowActive);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{ Debug.LogError($"AddComponent: invalid component type {componentType}"); return null; }
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			if (c is Transform nt)
			{
				var old = m_Transform;
				nt.m_Parent = old.m_Parent; nt.m_Children.AddRange(old.m_Children);
				nt.m_LocalPosition = old.m_LocalPosition; nt.m_LocalRotation = old.m_LocalRotation; nt.m_LocalScale = old.m_LocalScale;
				foreach (var ch in nt.m_Children) ch.m_Parent = nt;
				if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = nt;
				m_Components[m_Components.IndexOf(old)] = nt;
				m_Transform = nt; old.MarkDestroyed();
				return nt;
			}
			m_Components.Add(c);
			if (activeInHierarchy && s_SuspendAwake == 0) c.Activate();
			return c;
		}

		internal Component AddClonedComponent(Component src)
		{
			var c = (Component)Activator.CreateInstance(src.GetType(), true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		internal static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			if (map.Count == 0) s_SuspendAwake++;
			var go = new GameObject(src.name) { m_ActiveSelf = src.m_ActiveSelf, tag = src.tag, layer = src.layer };
			map[src] = go;
			if (src.m_Transform.GetType() != typeof(Transform)) go.AddComponent(src.m_Transform.GetType());
			var st = src.m_Transform; var dt = go.m_Transform;
			dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
			map[st] = dt;
			foreach (var c in src.m_Components)
				if (!(c is Transform) && !c.m_Destroyed) map[c] = go.AddClonedComponent(c);
			foreach (var child in st.m_Children)
			{
				var cg = CloneTree(child.gameObject, map);
				cg.m_Transform.m_Parent = dt; dt.m_Children.Add(cg.m_Transform);
			}
			return go;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
		public Component GetComponent(string type) => m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type);
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null && !(component is Object o && o == null); }
		public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
		public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed && c is T).Cast<T>().ToArray();
		public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
		public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
		public void GetComponents(Type type, List<Component> results) { results.Clear(); results.AddRange(GetComponents(type)); }

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			yield return this;
			foreach (var child in m_Transform.m_Children.ToArray())
				foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
		}
		internal IEnumerable<GameObject> SelfAndAncestors()
		{
			for (var t = m_Transform; t != null; t = t.m_Parent) yield return t.gameObject;
		}

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
		public Component GetComponentInParent(Type type, bool includeInactive = false) => GetComponentsInParent(type, includeInactive).FirstOrDefault();
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();
		public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }
		public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => SelfAndAncestors().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.GetComponents(type)).ToArray();

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (var c in m_Components.OfType<MonoBehaviour>().ToArray()) any |= Messages.TrySend(c, methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError($"SendMessage {methodName} has no receiver!");
		}
		/// <summary>
		/// The options argument is ignored and every object in the chain gets DontRequireReceiver,
		/// so a missing receiver is never reported. Unity logs an error for RequireReceiver.
		/// BroadcastMessage below does the same.
		/// </summary>
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{ foreach (var g in SelfAndAncestors().ToArray()) g.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{ foreach (var g in SelfAndDescendants(false).ToArray()) g.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver); }

		internal override void DestroyNow()
		{
			if (activeInHierarchy) ActivationChanged(false);
			DestroyTree();
			var p = m_Transform.m_Parent;
			if (p != null) { p.m_Children.Remove(m_Transform); m_Transform.m_Parent = null; }
		}
		void DestroyTree()
		{
			foreach (var child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyTree();
			foreach (var c in m_Components.ToArray()) if (!c.m_Destroyed) { c.OnDestroyed(); c.MarkDestroyed(); }
			MarkDestroyed();
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			var parts = name.TrimStart('/').Split('/');
			foreach (var go in FindAll(typeof(GameObject), false).Cast<GameObject>())
			{
				if (go.name != parts[parts.Length - 1]) continue;
				var t = go.m_Transform; bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.m_Parent; ok = t != null && t.name == parts[i]; }
				if (ok && (!name.StartsWith("/") || t.m_Parent == null)) return go;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
		/// <summary>
		/// An undefined tag simply yields an empty array here, and null from FindGameObjectWithTag.
		/// Unity throws a UnityException for a tag that is not defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) => FindAll(typeof(GameObject), false).Cast<GameObject>().Where(g => g.tag == tag).ToArray();
		/// <summary>
		/// Only an empty object named after the primitive type is created. Unity also adds a
		/// MeshFilter, a MeshRenderer and a matching Collider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type) => new GameObject(type.ToString());
	}
}
