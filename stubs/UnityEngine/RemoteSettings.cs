// Stand-in for UnityEngine.RemoteSettings (Unity Analytics): values from the JSON object in the file named by UNITY_STANDIN_REMOTE_SETTINGS
// (read at first use and when a ForceUpdate completes, at the end of its frame); no file means no settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static partial class RemoteSettings
	{
		public delegate void UpdatedEventHandler();
		public static event UpdatedEventHandler Updated;
		public static event Action BeforeFetchFromServer;
		public static event Action<bool, bool, int> Completed;

		static JObject s_Values;
		static JObject Values => s_Values ??= Read();
		static JObject Read()
		{
			var path = Environment.GetEnvironmentVariable("UNITY_STANDIN_REMOTE_SETTINGS");
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return new JObject();
			try { return JObject.Parse(File.ReadAllText(path)); }
			catch (Exception e) { Debug.LogWarning("RemoteSettings: unreadable " + path + ": " + e.Message); return new JObject(); }
		}
		// Like Unity's fetch, the update completes later: at the end of the current frame.
		public static void ForceUpdate()
		{
			BeforeFetchFromServer?.Invoke();
			FramePump.Post(() =>
			{
				var old = s_Values?.ToString();
				s_Values = Read();
				bool changed = old != s_Values.ToString();
				Updated?.Invoke();
				// No server is contacted, so wasUpdatedFromServer is always false and the status
				// is always 0. Unity passes the real server result here.
				Completed?.Invoke(false, changed, 0);
			});
		}
		/// <summary>
		/// This is always false here, because values come only from the local file.
		/// </summary>
		public static bool WasLastUpdatedFromServer() => false;
		static T Get<T>(string key, T defaultValue) { var t = Values[key]; if (t == null) return defaultValue; try { return t.ToObject<T>(); } catch { return defaultValue; } }
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static bool GetBool(string key, bool defaultValue = false) => Get(key, defaultValue);
		public static bool HasKey(string key) => Values[key] != null;
		public static int GetCount() => Values.Count;
		public static string[] GetKeys() => Values.Properties().Select(p => p.Name).ToArray();
		public static T GetObject<T>(string key = "") => (T)GetObject(typeof(T), key);
		public static object GetObject(Type type, string key = "")
		{
			var t = string.IsNullOrEmpty(key) ? Values : Values[key];
			return t == null ? null : JsonUtility.FromJson(t.ToString(), type);
		}
		public static IDictionary<string, object> GetDictionary(string key = "")
		{
			var t = (string.IsNullOrEmpty(key) ? Values : Values[key]) as JObject;
			return t?.Properties().ToDictionary(p => p.Name, p => p.Value is JValue v ? v.Value : (object)p.Value.ToString());
		}
	}
}
