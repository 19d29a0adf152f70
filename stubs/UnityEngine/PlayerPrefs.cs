// Stand-in for UnityEngine.PlayerPrefs (Unity engine): key/value store kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public class PlayerPrefsException : Exception { public PlayerPrefsException(string error) : base(error) { } }

	public static partial class PlayerPrefs
	{
		static string s_Path;
		static Dictionary<string, object> s_Values;
		static readonly object s_Lock = new object();

		static Dictionary<string, object> Values
		{
			get
			{
				var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_Values != null && s_Path == path) return s_Values;
				s_Path = path; s_Values = new Dictionary<string, object>();
				if (File.Exists(path))
					try
					{
						foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
							s_Values[p.Name] = p.Value.Type == JTokenType.Integer ? (object)p.Value.Value<int>() : p.Value.Type == JTokenType.Float ? p.Value.Value<float>() : (object)p.Value.Value<string>();
					}
					catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
				return s_Values;
			}
		}
		/// <summary>
		/// Every set writes the whole store to disk at once; Unity keeps changes in memory until
		/// Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; Save(); } }
		static T Get<T>(string key, T defaultValue) { lock (s_Lock) return Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue; }

		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static int GetInt(string key) => GetInt(key, 0);
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static string GetString(string key) => GetString(key, "");
		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) Save(); } }
		public static void DeleteAll() { lock (s_Lock) { Values.Clear(); Save(); } }
		public static void Save()
		{
			lock (s_Lock)
			{
				var o = new JObject();
				foreach (var kv in Values) o[kv.Key] = JToken.FromObject(kv.Value);
				var tmp = s_Path + ".tmp";
				File.WriteAllText(tmp, o.ToString());
				File.Move(tmp, s_Path, true);
			}
		}
	}
}
