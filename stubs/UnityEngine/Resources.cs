// Stand-in for UnityEngine.Resources and UnityEngine.TextAsset (Unity engine): assets read from every Resources/ folder under a root on disk
// (UNITY_STANDIN_ROOT, paths separated by the platform path separator; default: the folder holding Game.sln above the program).
// Text files load as TextAsset; ScriptableObject types load from <path>.json via JsonUtility.FromJsonOverwrite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public partial class TextAsset : Object
	{
		byte[] m_Bytes;
		string m_Text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_Text = text ?? ""; }
		internal TextAsset(byte[] bytes, string name) { m_Bytes = bytes; this.name = name; }
		public string text => m_Text ??= Encoding.UTF8.GetString(m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? m_Bytes.AsSpan(3) : m_Bytes);
		public byte[] bytes => m_Bytes ??= Encoding.UTF8.GetBytes(m_Text);
		public long dataSize => bytes.Length;
		public override string ToString() => text;
	}

	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static partial class Resources
	{
		static string s_CachedRootSpec;
		static List<string> s_Folders;

		// Every Resources folder under the root(s).
		internal static List<string> Folders
		{
			get
			{
				var spec = Environment.GetEnvironmentVariable("UNITY_STANDIN_ROOT");
				if (string.IsNullOrEmpty(spec)) spec = FindSolutionRoot();
				if (s_Folders != null && s_CachedRootSpec == spec) return s_Folders;
				var list = new List<string>();
				foreach (var root in (spec ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).Where(Directory.Exists))
				{
					if (Path.GetFileName(root.TrimEnd('/', '\\')) == "Resources") list.Add(root);
					list.AddRange(EnumerateResourceDirs(root));
				}
				s_CachedRootSpec = spec;
				return s_Folders = list;
			}
		}
		static IEnumerable<string> EnumerateResourceDirs(string dir)
		{
			string[] subs;
			try { subs = Directory.GetDirectories(dir); } catch { yield break; }
			foreach (var s in subs.OrderBy(x => x, StringComparer.Ordinal))
			{
				var n = Path.GetFileName(s);
				if (n.StartsWith(".") || n == "bin" || n == "obj" || n == "node_modules") continue;
				if (n == "Resources") yield return s;
				foreach (var d in EnumerateResourceDirs(s)) yield return d;
			}
		}
		static string FindSolutionRoot()
		{
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "Game.sln"))) return d.FullName;
			return null;
		}

		static IEnumerable<string> FilesFor(string path)
		{
			path = path.Replace('\\', '/').Trim('/');
			foreach (var folder in Folders)
			{
				var full = Path.Combine(folder, path);
				var dir = Path.GetDirectoryName(full); var stem = Path.GetFileName(full);
				if (!Directory.Exists(dir)) continue;
				foreach (var f in Directory.GetFiles(dir).OrderBy(x => x, StringComparer.Ordinal))
					if (!f.EndsWith(".meta") && string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)) yield return f;
			}
		}

		static Object LoadFile(string file, Type type)
		{
			var name = Path.GetFileNameWithoutExtension(file);
			if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
			{
				if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) return null;
				var so = ScriptableObject.CreateInstance(type);
				JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
				so.name = name;
				return so;
			}
			// Only TextAsset from any file and ScriptableObject from .json load here; other asset
			// types such as textures or prefabs give null, unlike Unity.
			if (type.IsAssignableFrom(typeof(TextAsset))) return new TextAsset(File.ReadAllBytes(file), name);
			return null;
		}

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			foreach (var f in FilesFor(path)) { var o = LoadFile(f, systemTypeInstance); if (o != null) return o; }
			return null;
		}
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			var result = new List<Object>();
			path = path.Replace('\\', '/').Trim('/');
			foreach (var folder in Folders)
			{
				var dir = Path.Combine(folder, path);
				if (Directory.Exists(dir))
				{
					foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(x => !x.EndsWith(".meta")).OrderBy(x => x, StringComparer.Ordinal))
						if (LoadFile(f, systemTypeInstance) is Object o) result.Add(o);
				}
				else foreach (var f in FilesFor(path)) if (f.StartsWith(folder) && LoadFile(f, systemTypeInstance) is Object o) result.Add(o);
			}
			return result.ToArray();
		}
		public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
		public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
		/// <summary>
		/// Loads at once and returns an already completed request in this stub, unlike Unity, which
		/// loads in the background over later frames.
		/// </summary>
		public static ResourceRequest LoadAsync(string path, Type type) { var r = new ResourceRequest { asset = Load(path, type) }; r.Complete(); return r; }
		public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll(typeof(T), true).Cast<T>().ToArray();
		public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindAll(type, true).ToArray();
		/// <summary>
		/// Does nothing in this stub, unlike Unity, which unloads the asset from memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
		/// <summary>
		/// Always gives null in this stub, unlike Unity, which returns the named built-in asset.
		/// </summary>
		public static T GetBuiltinResource<T>(string path) where T : Object => null;
	}
}
