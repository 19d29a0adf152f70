// Stand-in for UnityEngine.SceneManagement (Unity engine): every name is an empty scene. Loading one raises the load
// events; a Single load destroys the objects not kept with DontDestroyOnLoad and unloads the other scenes. Async
// loads advance at frame ends and hold at 0.9 while allowSceneActivation is false.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }
	public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

	public partial struct Scene : IEquatable<Scene>
	{
		internal int m_Handle;
		public int handle => m_Handle;
		public bool IsValid() => SceneManager.Find(m_Handle) != null;
		public string name => SceneManager.Find(m_Handle)?.Name;
		/// <summary>
		/// Built from the name under Assets/Scenes in this stub, unlike Unity, which gives the
		/// scene's real asset path.
		/// </summary>
		public string path => SceneManager.Find(m_Handle) is { } s ? "Assets/Scenes/" + s.Name + ".unity" : null;
		/// <summary>
		/// Always -1 here, which Unity gives only to scenes not in the build settings.
		/// </summary>
		public int buildIndex => -1;
		public bool isLoaded => IsValid();
		public int rootCount => GetRootGameObjects().Length;
		public GameObject[] GetRootGameObjects() { int handle = m_Handle; return Object.FindAll(typeof(GameObject), true).Cast<GameObject>()
			.Where(g => g.m_Scene.m_Handle == handle && g.transform.parent == null).ToArray(); }
		public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
		public bool Equals(Scene other) => m_Handle == other.m_Handle;
		public override bool Equals(object o) => o is Scene s && Equals(s);
		public override int GetHashCode() => m_Handle;
		public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
		public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
	}

	public static partial class SceneManager
	{
		internal sealed class Loaded { public int Handle; public string Name; }
		static readonly List<Loaded> s_Scenes = new List<Loaded> { new Loaded { Handle = 1, Name = "" } };
		static int s_NextHandle = 2;
		static Loaded s_Active = s_Scenes[0];

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static Loaded Find(int handle) => s_Scenes.FirstOrDefault(s => s.Handle == handle);
		static Scene Of(Loaded s) => new Scene { m_Handle = s?.Handle ?? 0 };

		public static int sceneCount => s_Scenes.Count;
		public static Scene GetActiveScene() => Of(s_Active);
		public static Scene GetSceneAt(int index) => Of(s_Scenes[index]);
		public static Scene GetSceneByName(string name) => Of(s_Scenes.FirstOrDefault(s => s.Name == name));

		public static bool SetActiveScene(Scene scene)
		{
			var s = Find(scene.m_Handle);
			if (s == null) return false;
			var old = s_Active; s_Active = s;
			if (old != s) activeSceneChanged?.Invoke(Of(old), Of(s));
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => FramePump.Post(() => Load(sceneName, mode));
		public static void LoadScene(string sceneName, LoadSceneParameters parameters) => LoadScene(sceneName, parameters.loadSceneMode);

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			FramePump.Poll(() =>
			{
				op.progress = 0.9f;
				if (!op.allowSceneActivation) return false;
				Load(sceneName, mode);
				op.Complete();
				return true;
			});
			return op;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

		static void Load(string name, LoadSceneMode mode)
		{
			var s = new Loaded { Handle = s_NextHandle++, Name = name };
			if (mode == LoadSceneMode.Single)
			{
				PlayerLoopRunner.DestroySceneObjects();
				foreach (var old in s_Scenes.ToArray()) Unload(old);
			}
			s_Scenes.Add(s);
			if (mode == LoadSceneMode.Single || s_Active == null) SetActiveScene(Of(s));
			sceneLoaded?.Invoke(Of(s), mode);
		}

		static void Unload(Loaded s)
		{
			s_Scenes.Remove(s);
			if (s_Active == s) s_Active = null;
			sceneUnloaded?.Invoke(Of(s));
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
		public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
		{
			var s = Find(scene.m_Handle);
			// Unity refuses to unload the last loaded scene.
			if (s == null || s_Scenes.Count < 2) return null;
			var op = new AsyncOperation();
			FramePump.Post(() =>
			{
				Unload(s);
				if (s_Active == null && s_Scenes.Count > 0) SetActiveScene(Of(s_Scenes[0]));
				op.Complete();
			});
			return op;
		}
		public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
	}

	public partial struct LoadSceneParameters
	{
		public LoadSceneMode loadSceneMode;
		public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
	}
}
