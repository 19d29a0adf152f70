using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ZaldeLix.Async;
using ZaldeLix.Persistence;
using JetBrains.Annotations;

namespace ZaldeLix.Platforms.NintendoSwitch
{
	/// <summary>
	/// An implementation of <see cref="NamedStreamSaveData"/>, providing support for save games on the Switch.
	/// </summary>
	public sealed class NintendoSwitchSaveData : NamedStreamSaveData
	{
		private const string NAME = "NintendoSwitchGameData";
		private const string EXTENSION = ".sav";
		/// <summary>
		/// Matches names ending in ".sav" with at least one character before the extension.
		/// </summary>
		private const string SEARCH_PATTERN = ".+\\.sav$";

		public override string Name => NAME;

		private readonly Regex identifierRegex;

		/// <summary>
		/// Constructs a new save data directory.
		/// </summary>
		/// <param name="productName">Name of the game.</param>
		/// <param name="version">The version number of the application.</param>
		public NintendoSwitchSaveData(string productName, int version) : base(productName, version)
		{
			identifierRegex = new Regex(SEARCH_PATTERN);
		}

		public override AsyncResult<bool> Initialize() => new InstantAsyncResult<bool>(true);

		/// <summary>
		/// Gets a stream to write save data to. Calls internal.
		/// </summary>
		/// <param name="identifier">The save data identifier.</param>
		/// <returns>A stream connected to save data.</returns>
		protected override AsyncResult<Stream> TryGetSaveDataWriteStreamAsync(string identifier) => SemaphoreAsyncResult<Stream>.Run(() => TryGetSaveDataWriteStreamAsyncWork(identifier));
		/// <summary>
		/// Any construction failure becomes a null stream, so callers must treat null as failure.
		/// </summary>
		private Stream TryGetSaveDataWriteStreamAsyncWork(string identifier)
		{
			try
			{
				return new NintendoSwitchFileStream(identifier + EXTENSION, FileAccess.Write);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Gets an existing save data to access. Calls internal.
		/// </summary>
		/// <param name="identifier">The save data identifier.</param>
		/// <returns>A stream connected to save data.</returns>
		protected override AsyncResult<Stream> TryGetSaveDataReadStreamAsync(string identifier) => SemaphoreAsyncResult<Stream>.Run(() => TryGetSaveDataReadStreamAsyncWork(identifier));
		private Stream TryGetSaveDataReadStreamAsyncWork(string identifier)
		{
			try
			{
				// A missing file returns null here before the stream constructor could throw.
				if (!ExistsAsyncWork(identifier)) return null;

				return new NintendoSwitchFileStream(identifier + EXTENSION, FileAccess.Read);
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected override AsyncResult<string[]> GetSaveDataIdentifiersAsync() => SemaphoreAsyncResult<string[]>.Run(GetSaveDataIdentifiersAsyncWork);
		private string[] GetSaveDataIdentifiersAsyncWork()
		{
			var mountRoot = NintendoSwitchManager.MountName + ":";
			string[] fileNamesOut;

			if (PersistenceFileUtility.TryGetDirectoryFileNames(mountRoot, SEARCH_PATTERN, out fileNamesOut))
			{
				for (int i = 0; i < fileNamesOut.Length; i++)
				{
					// Identifiers are stored without the extension; FileExists and the stream
					// constructors add it back.
					fileNamesOut[i] = Path.GetFileNameWithoutExtension(fileNamesOut[i]);
				}

				return fileNamesOut;
			}

			// Null means the directory listing failed, unlike an empty array, which means no saves
			// exist.
			return null;
		}

		private bool IsSave(string identifier)
		{
			// The pattern needs a ".sav" suffix, so the extension is added back before matching.
			return identifier == AutoSaveIdentifier || identifierRegex.IsMatch(identifier + EXTENSION);
		}

		public override AsyncResult<bool> DeleteAsync(string identifier) => SemaphoreAsyncResult<bool>.Run(() => DeleteSave(identifier));
		public override AsyncResult<bool> DeleteAllAsync(string user = null) => SemaphoreAsyncResult<bool>.Run(() => DeleteAllAsyncWork(user));
		protected override bool DeleteAllAsyncWork(string user)
		{
			// With no user, platform files are deleted first; the base class still runs
			// afterwards, and the platform result is not returned.
			if (user == null) DeleteAllAsyncWork();
			return base.DeleteAllAsyncWork(user);
		}

		private bool DeleteAllAsyncWork()
		{
			var success = true;
			var identifiers = GetSaveDataIdentifiersAsyncWork();

			if (identifiers == null)
			{
				return false;
			}

			foreach (var identifier in identifiers)
			{
				if (IsSave(identifier))
				{
					// Deletion continues after a failure; the result is true only when every
					// attempt succeeded.
					success &= DeleteSave(identifier);
				}
			}

			return success;
		}

		private bool DeleteSave(string identifier)
		{
			try
			{
				return FileDelete(identifier);
			}
			catch (Exception)
			{
				return false;
			}
		}

		protected override AsyncResult<string> GetNewIdentifierAsync() => SemaphoreAsyncResult<string>.Run(GetNewIdentifierAsyncWork);
		private string GetNewIdentifierAsyncWork()
		{
			var identifiers = GetSaveDataIdentifiersAsyncWork();

			if (identifiers == null)
			{
				// Default implementation should work, possibly it is generated per-platform. 
				var result = base.GetNewIdentifierAsync();
				// Blocks this worker thread until the base identifier is ready.
				result.WaitOne();
				return result.Result + EXTENSION;
			}

			var identifierSet = new HashSet<string>(identifiers);
			int number = 0;
			string identifier;

			do
			{
				// Gives "000.sav", "001.sav", and so on. The listed identifiers have no extension,
				// so the lookup also checks the name without it.
				identifier = $"{number++:000}{EXTENSION}";
			}
			while (identifierSet.Contains(identifier) || identifierSet.Contains(Path.GetFileNameWithoutExtension(identifier)));

			return identifier;
		}

		public override AsyncResult<bool> ExistsAsync(string identfier) => SemaphoreAsyncResult<bool>.Run(() => ExistsAsyncWork(identfier));
		private bool ExistsAsyncWork(string identifier)
		{
			try
			{
				return FileExists(identifier);
			}
			catch (Exception)
			{
				LogError("Could not search for file");
				return false;
			}
		}

		private bool FileExists(string identifier)
		{
			return NintendoSwitchManager.FileExists(identifier + EXTENSION);
		}
		
		private bool FileDelete(string identifier)
		{
			return false;
		}
	}
}
