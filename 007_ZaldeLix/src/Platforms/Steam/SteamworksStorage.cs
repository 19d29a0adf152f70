/*
 * Backs file-system storage with Steamworks remote files by opening a read or write stream on the
 * storage file name.
 */
using System.IO;
using ZaldeLix.Persistence;
namespace ZaldeLix.Platforms.Steam
{
	public class SteamworksStorage : FileSystemStorage
	{
		public SteamworksStorage(string productName, DataLocality locality) : base(productName, locality)
		{
		}

		protected override Stream GetReadStream()
		{
			// A missing file yields null instead of letting the stream constructor throw
			// FileNotFoundException.
			if (!SteamworksFileStream.FileExists(FileName))
			{
				return null;
			}
			return new SteamworksFileStream(FileName, FileAccess.Read);
		}

		protected override Stream GetWriteStream()
		{
			// Written bytes are uploaded only when the returned stream is disposed.
			return new SteamworksFileStream(FileName, FileAccess.Write);
		}
	}
}
