/*
 * Keeps each save as a file named after its identifier plus ".sav" in Unity's persistent data
 * folder. Every operation runs inside SemaphoreAsyncResult<T>.Run, so callers get an AsyncResult
 * rather than a direct value. Read and write streams come from PersistenceFileUtility, and a
 * reported failure becomes a null result. The identifier listing strips folders and the extension,
 * so its names are the same identifiers GetPath turns back into paths.
 */
using System.IO;
using ZaldeLix.Async;
using ZaldeLix.Persistence;
using UnityEngine;

namespace ZaldeLix.Platforms.GoogleStadia
{
	/// <summary>
	/// Saves are "&lt;identifier&gt;.sav" files in the instance's save data folder
	/// (Application.persistentDataPath).
	/// </summary>
	public partial class GoogleStadiaSaveData
	{
		private const string EXTENSION = ".sav";

		/// <summary>
		/// Example: identifier "slot1" becomes persistentDataPath/slot1.sav.
		/// </summary>
		private static string GetPath(string identifier) => Path.Combine(Application.persistentDataPath, identifier + EXTENSION);

		protected override AsyncResult<Stream> TryGetSaveDataWriteStreamAsync(string identifier) => SemaphoreAsyncResult<Stream>.Run(() =>
		{
			FileStream stream;
			// A failed open puts null in the result instead of throwing; the stream is returned
			// undisposed.
			return PersistenceFileUtility.TryGetFileWriteStream(GetPath(identifier), out stream) ? stream : null;
		});

		protected override AsyncResult<Stream> TryGetSaveDataReadStreamAsync(string identifier) => SemaphoreAsyncResult<Stream>.Run(() =>
		{
			FileStream stream;
			return PersistenceFileUtility.TryGetFileReadStream(GetPath(identifier), out stream) ? stream : null;
		});

		protected override AsyncResult<string[]> GetSaveDataIdentifiersAsync() => SemaphoreAsyncResult<string[]>.Run(() =>
		{
			string[] paths;
			// The "*.sav" pattern limits the listing to save files; a failed listing gives null,
			// not an empty array.
			if (!PersistenceFileUtility.TryGetDirectoryFileNames(Application.persistentDataPath, "*" + EXTENSION, out paths)) return null;
			for (var i = 0; i < paths.Length; i++)
				paths[i] = Path.GetFileNameWithoutExtension(paths[i]);
			return paths;
		});

		public override AsyncResult<bool> DeleteAsync(string identifier) => SemaphoreAsyncResult<bool>.Run(() =>
		{
			var path = GetPath(identifier);
			// The existence check lets the result tell whether a save was actually removed.
			if (!File.Exists(path)) return false;
			File.Delete(path);
			return true;
		});

		public override AsyncResult<bool> ExistsAsync(string identfier) => SemaphoreAsyncResult<bool>.Run(() => File.Exists(GetPath(identfier)));
	}
}
