// Stand-in for UnityEngine.AssetBundle (Unity engine): a bundle is any readable file or downloaded body; it holds no
// assets. Loads complete at a frame's end; a second load of an already loaded bundle fails as in Unity.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public partial struct Hash128 : IEquatable<Hash128>
	{
		readonly uint m0, m1, m2, m3;
		public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m0 = u32_0; m1 = u32_1; m2 = u32_2; m3 = u32_3; }
		public bool isValid => (m0 | m1 | m2 | m3) != 0;
		public bool Equals(Hash128 o) => m0 == o.m0 && m1 == o.m1 && m2 == o.m2 && m3 == o.m3;
		public override bool Equals(object o) => o is Hash128 h && Equals(h);
		public override int GetHashCode() => HashCode.Combine(m0, m1, m2, m3);
		public override string ToString() => $"{m0:x8}{m1:x8}{m2:x8}{m3:x8}";
	}

	public partial class AssetBundle : Object
	{
		static readonly HashSet<string> s_Loaded = new HashSet<string>();
		string m_Key;

		internal static AssetBundle FromData(string name, byte[] data, out string error)
		{
			error = null;
			// Any non-empty data counts as a bundle here; Unity fails on data that is not a valid
			// archive.
			if (data == null || data.Length == 0) { error = "Failed to decompress data for the AssetBundle"; return null; }
			if (!s_Loaded.Add(name)) { error = $"The AssetBundle '{name}' can't be loaded because another AssetBundle with the same files is already loaded."; return null; }
			return new AssetBundle { name = name, m_Key = name };
		}

		/// <summary>
		/// crc and offset go unused here; Unity checks a non-zero crc and starts reading at offset.
		/// </summary>
		public static AssetBundle LoadFromFile(string path, uint crc = 0, ulong offset = 0)
		{
			byte[] data = null;
			try { data = File.ReadAllBytes(path); } catch (Exception) { }
			var b = data == null ? null : FromData(Path.GetFileName(path), data, out var error);
			if (b == null) Debug.LogError($"Unable to open archive file: {path}");
			return b;
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc = 0, ulong offset = 0)
		{
			var request = new AssetBundleCreateRequest();
			FramePump.Post(() => { request.assetBundle = LoadFromFile(path, crc, offset); request.Complete(); });
			return request;
		}

		public bool isStreamedSceneAssetBundle => false;
		public string[] GetAllAssetNames() => Array.Empty<string>();
		public string[] GetAllScenePaths() => Array.Empty<string>();
		public bool Contains(string name) => false;
		public Object[] LoadAllAssets() => Array.Empty<Object>();
		public T[] LoadAllAssets<T>() where T : Object => Array.Empty<T>();
		public Object LoadAsset(string name) => null;
		public T LoadAsset<T>(string name) where T : Object => null;

		public void Unload(bool unloadAllLoadedObjects)
		{
			s_Loaded.Remove(m_Key);
			DestroyImmediate(this);
		}

		public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
		{
			foreach (var o in FindAll(typeof(AssetBundle), true)) yield return (AssetBundle)o;
		}
	}

	public partial class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
