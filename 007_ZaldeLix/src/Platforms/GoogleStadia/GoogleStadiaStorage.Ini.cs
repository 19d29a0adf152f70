/*
 * Holds settings in one in-memory INI object backed by Settings.ini in Unity's persistent data
 * folder. Initialize replaces the object and parses the file when it exists. The key methods touch
 * only memory, and nothing reaches disk until SaveInternal writes out the whole object.
 */
using System.IO;
using ZaldeLix.Persistence;

namespace ZaldeLix.Platforms.GoogleStadia
{
	/// <summary>
	/// Settings as an INI file in the instance's save data folder, read on Initialize.
	/// </summary>
	internal partial class GoogleStadiaStorage
	{
		private const string FILE_NAME = "Settings.ini";

		private INI ini = new INI();

		private static string FilePath => Path.Combine(UnityEngine.Application.persistentDataPath, FILE_NAME);

		public override bool Initialize()
		{
			// A fresh object drops keys set before Initialize, and a missing file leaves the set
			// empty.
			ini = new INI();
			if (File.Exists(FilePath))
			{
				using (var reader = new StreamReader(FilePath))
					ini.ParseINI(reader);
			}
			return true;
		}

		protected override bool SetStringInternal(string key, string value) => ini.SetKey(key, value);
		protected override bool TryGetStringInternal(string key, out string value) => ini.TryGetValue(key, out value);
		protected override bool HasKeyInternal(string key) => ini.HasKey(key);
		protected override bool TryDeleteKeyInternal(string key) => ini.Delete(key);

		protected override bool DeleteAllInternal()
		{
			ini = new INI();
			// Saving the empty object clears the file as well as memory.
			return SaveInternal();
		}

		protected override bool SaveInternal()
		{
			FileStream stream;
			if (!PersistenceFileUtility.TryGetFileWriteStream(FilePath, out stream)) return false;
			// Disposing the writer also closes the file stream.
			using (var writer = new StreamWriter(stream))
				ini.Write(writer);
			return true;
		}
	}
}
