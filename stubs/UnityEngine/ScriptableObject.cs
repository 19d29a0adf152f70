// Stand-in for UnityEngine.ScriptableObject (Unity engine): data objects; CreateInstance sends Awake/OnEnable, Destroy sends OnDisable/OnDestroy.
using System;
using System.Linq;

namespace UnityEngine
{
	public partial class ScriptableObject : Object
	{
		/// <summary>
		/// Nothing in this stub reads this flag except SendLifecycle, so OnDisable is sent only for
		/// an instance that received OnEnable.
		/// </summary>
		bool m_Enabled;
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) { Debug.LogError($"Instance of {type} couldn't be created."); return null; }
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.SendLifecycle(true);
			return so;
		}
		public static ScriptableObject CreateInstance(string className)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return Type.EmptyTypes; } })
				.FirstOrDefault(t => (t.Name == className || t.FullName == className) && typeof(ScriptableObject).IsAssignableFrom(t));
			return CreateInstance(type);
		}
		internal void SendLifecycle(bool created)
		{
			if (created) { Messages.Call(this, "Awake"); m_Enabled = true; Messages.Call(this, "OnEnable"); }
			else { if (m_Enabled) { m_Enabled = false; Messages.Call(this, "OnDisable"); } Messages.Call(this, "OnDestroy"); }
		}
		internal override void DestroyNow() { SendLifecycle(false); MarkDestroyed(); }
		/// <summary>
		/// This stub does nothing here; in Unity this marks the object as changed in the editor.
		/// </summary>
		public void SetDirty() { }
	}
}
