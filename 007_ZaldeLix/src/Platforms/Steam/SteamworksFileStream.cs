using System;
using System.IO;
using UnityEngine;

namespace ZaldeLix.Platforms.Steam
{
	/// <summary>
	/// Establishes a <see cref="Stream"/> connection to a remote file on Steamworks.
	/// </summary>
	public sealed partial class SteamworksFileStream : Stream
	{
		private string        path;
		private MemoryStream  memoryStream;
		private FileAccess    fileAccess;

		/// <summary>
		/// Creates a new <see cref="Steamworks.RemoteStorage"/>-based file at provided path.
		/// </summary>
		/// <param name="path">Path of file to create and connect to.</param>
		/// <param name="fileAccess">Rights that will be granted by this connection to the underlying file.</param>
		/// <exception cref="InvalidOperationException">Thrown when Steamworks is not initialized.</exception>
		/// <exception cref="NotSupportedException">Thrown when using <see cref="FileAccess.ReadWrite"/> <paramref name="fileAccess"/></exception>
		public SteamworksFileStream(string path, FileAccess fileAccess)
		{
			if (!SteamworksManager.Initialized)
			{
				throw new InvalidOperationException("Steamworks is not initialized");
			}

			// Only Read and Write are accepted; any other value, including ReadWrite, throws
			// before any field is assigned.
			switch (fileAccess)
			{
				case FileAccess.Read:
					// A missing file fails here at construction rather than on the first read, so
					// a read stream always points at an existing remote file.
					if (!FileExists(path))
					{
						throw new FileNotFoundException("The file was not found in Steamworks storage", path);
					}
					// Read streams load lazily: the buffer is filled from remote storage on the
					// first member access, not in the constructor.
					memoryStream = null;
					break;
				
				case FileAccess.Write:
					// Writes collect in memory and reach remote storage only when the stream is
					// disposed.
					memoryStream = new MemoryStream();
					break;
				
				// It is significantly easier to not want to deal with ReadWrite without permissions. 
				default:
					throw new NotSupportedException("This stream does not support ReadWrite");
			}
			
			this.path = path;
			this.fileAccess = fileAccess;
		}

		/// <summary>
		/// Determines whether a file with a provided path currently exists on the Steamworks server.
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>True if the file exists.</returns>
		public static bool FileExists(string     path)                 => SteamRemoteStorage.FileExists(path);

		#region Overrides
		public override bool CanRead      { get { EnsureStreamInitialized(); return memoryStream.CanRead; } }
		public override bool CanSeek      { get { EnsureStreamInitialized(); return memoryStream.CanSeek; } }
		public override bool CanWrite     { get { EnsureStreamInitialized(); return memoryStream.CanWrite; } }

		public override void    Flush()     { EnsureStreamInitialized(); memoryStream.Flush(); }

		private void WriteToSteam()
		{
			EnsureStreamInitialized();

			// ToArray copies the whole buffer regardless of Position, so every written byte is
			// uploaded even after a seek back.
			var buffer = memoryStream.ToArray();
			var result = SteamRemoteStorage.FileWrite(path, buffer, buffer.Length);

			// A failed upload is logged and then reported to the caller as an IOException.
			if (!result)
			{
				
				Debug.LogErrorFormat("SteamWorksFileStream could not write {0} ({1}) to disk", path, CoreEnvironment.UnitFormatter.Byte.FromBytes(buffer.Length));

				if (!SteamRemoteStorage.GetQuota(out var totalQuota, out var availableQuota))
				{
					Debug.LogErrorFormat("SteamWorksFileStream could not get quota");
					throw new IOException("SteamWorksFileStream could not write " + path);
				}

				// GetQuota gives the total bytes first, then the available bytes.
				Debug.LogFormat("SteamWorksFileStream quota reported: {0} available of {1} total", CoreEnvironment.UnitFormatter.Byte.FromBytes((long)availableQuota), CoreEnvironment.UnitFormatter.Byte.FromBytes((long)totalQuota));
				throw new IOException("SteamWorksFileStream could not write " + path);
			}
		}

		public override long    Length     { get { EnsureStreamInitialized(); return memoryStream.Length; } }
		public override long    Position   { get { EnsureStreamInitialized(); return memoryStream.Position; }
			set { EnsureStreamInitialized(); memoryStream.Position = value; } }

		public override int     Read(byte[] buffer, int offset, int count)	  { EnsureStreamInitialized();	return memoryStream.Read(buffer, offset, count); }
		public override long    Seek(long offset, SeekOrigin origin)	      { EnsureStreamInitialized();	return memoryStream.Seek(offset, origin); }
		public override void    SetLength(long value)					      { EnsureStreamInitialized();	memoryStream.SetLength(value); }
		public override void    Write(byte[] buffer, int offset, int count)	  { EnsureStreamInitialized();	memoryStream.Write(buffer, offset, count); }

		private void EnsureStreamInitialized()
		{
			// Only read streams are filled here; write streams already hold a buffer from the
			// constructor.
			if (fileAccess == FileAccess.Read && this.memoryStream == null)
			{
				// The buffer is sized to the reported file size, but the view uses the length
				// actually read, so a shorter read yields a shorter stream.
				var buffer = new byte[SteamRemoteStorage.GetFileSize(path)];
				var readLength = SteamRemoteStorage.FileRead(path, buffer, buffer.Length);
				// The stream is read-only, so CanWrite is false and Write or SetLength throw on a
				// read stream.
				this.memoryStream = new MemoryStream(buffer, 0, readLength, writable:false);
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (fileAccess == FileAccess.Write)
			{
				// Upload runs before the memory stream is disposed, since ToArray needs the
				// buffered data.
				WriteToSteam();
			}

			memoryStream?.Dispose();
			
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Placeholder stubs.
		/// </summary>
		private static class SteamworksManager
		{
			/// <summary>
			/// Whether Steamworks is currently initialised.
			/// </summary>
			public static bool Initialized { get; set; }
		}
		
		/// <summary>
		/// Placeholder stubs.
		/// </summary>
		private static partial class SteamRemoteStorage
		{
		}
	}
}
