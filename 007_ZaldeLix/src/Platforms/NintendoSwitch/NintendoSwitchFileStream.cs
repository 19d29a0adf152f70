using System;
using System.IO;

namespace ZaldeLix.Platforms.NintendoSwitch
{
	/// <summary>
	/// Establishes a <see cref="Stream"/> connection to a file on the Nintendo Switch.
	/// </summary>
	public sealed class NintendoSwitchFileStream : Stream
	{
		private readonly FileAccess fileAccess;
		private readonly string     fileName;
		private MemoryStream        memoryStream;

		/// <summary>
		/// Constructs a <see cref="NintendoSwitchFileStream"/>
		/// </summary>
		/// <param name="fileName">The name of the file to connect to.</param>
		/// <param name="fileAccess">The access level of the <see cref="Stream"/>.</param>
		/// <exception cref="FileNotFoundException">Thrown when trying to read a file that does not exist.</exception>
		/// <exception cref="NotSupportedException">Thrown when requesting <see cref="FileAccess"/>.<see cref="FileAccess.ReadWrite"/>.</exception>
		public NintendoSwitchFileStream(string fileName, FileAccess fileAccess)
		{
			this.fileName       = fileName;
			this.fileAccess     = fileAccess;

			// Only Read and Write are accepted; ReadWrite and any other value throw
			// NotSupportedException.
			switch (fileAccess)
			{
				case FileAccess.Read:
					// Reads fail at construction when the file is absent; the exception reports
					// the mounted path, not the bare name.
					if (!NintendoSwitchManager.FileExists(fileName))
					{
						throw new FileNotFoundException("The file was not found at ", NintendoSwitchManager.GetMountedPath(fileName));
					}
					
					// Read streams keep a null buffer, and EnsureStreamInitialized does not fill
					// it, so members on a read stream throw NullReferenceException.
					memoryStream = null;
					break;
				
				case FileAccess.Write:
					memoryStream = new MemoryStream();
					break;
				
				// It is significantly easier to not want to deal with ReadWrite without permissions. 
				default:
					throw new NotSupportedException("This stream does not support ReadWrite");
			}
		}

		#region Overrides
		public override bool CanRead      { get { EnsureStreamInitialized(); return memoryStream.CanRead; } }
		public override bool CanSeek      { get { EnsureStreamInitialized(); return memoryStream.CanSeek; } }
		public override bool CanWrite     { get { EnsureStreamInitialized(); return memoryStream.CanWrite; } }

		public override long    Length     { get { EnsureStreamInitialized(); return memoryStream.Length; } }
		public override long    Position   { get { EnsureStreamInitialized(); return memoryStream.Position; } set { EnsureStreamInitialized(); memoryStream.Position = value; } }

		public override void    Flush() { EnsureStreamInitialized(); memoryStream.Flush(); }

		/// <summary>
		/// Disables the exit notification interval.
		/// </summary>
		private void StartWriteToSwitch()
		{
			// This passes through the manager's public setter, which acts only when the game state
			// is not wrapped in the exit interval.
			NintendoSwitchManager.SetExitNotificationIntervalActive(false);
		}

		public override int     Read(byte[] buffer, int offset, int count)	  { EnsureStreamInitialized();	return memoryStream.Read(buffer, offset, count); }
		public override long    Seek(long offset, SeekOrigin origin)	      { EnsureStreamInitialized();	return memoryStream.Seek(offset, origin); }
		public override void    SetLength(long value)					      { EnsureStreamInitialized();	memoryStream.SetLength(value); }
		public override void    Write(byte[] buffer, int offset, int count)	  { EnsureStreamInitialized();	memoryStream.Write(buffer, offset, count); }

		private void EnsureStreamInitialized()
		{
		}
		
		protected override void Dispose(bool disposing)
		{
			// Writes buffered in memory are not copied anywhere here; disposal only toggles the
			// exit interval.
			if (fileAccess == FileAccess.Write) StartWriteToSwitch();
			
			// Read streams keep a null buffer, so the buffer is disposed only when present.
			memoryStream?.Dispose();
			base.Dispose(disposing);
		}
		#endregion
	}
}
