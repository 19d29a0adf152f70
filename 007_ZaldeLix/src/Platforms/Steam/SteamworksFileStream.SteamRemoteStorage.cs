/*
 * Forwards remote storage calls unchanged to Steamworks.SteamRemoteStorage. Inside
 * SteamworksFileStream, the short name SteamRemoteStorage resolves to this nested class rather
 * than the Steamworks one.
 */
namespace ZaldeLix.Platforms.Steam
{
	public sealed partial class SteamworksFileStream
	{
		/// <summary>
		/// Hands the remote storage calls on to the Steamworks API.
		/// </summary>
		private static partial class SteamRemoteStorage
		{
			public static bool FileExists(string path) => Steamworks.SteamRemoteStorage.FileExists(path);
			public static bool FileWrite(string path, byte[] data, int length) => Steamworks.SteamRemoteStorage.FileWrite(path, data, length);
			/// <summary>
			/// The int from Steamworks is passed through unchanged for the caller to check.
			/// </summary>
			public static int FileRead(string path, byte[] data, int length) => Steamworks.SteamRemoteStorage.FileRead(path, data, length);
			public static int GetFileSize(string path) => Steamworks.SteamRemoteStorage.GetFileSize(path);
			/// <summary>
			/// Both out values come straight from the Steamworks call.
			/// </summary>
			public static bool GetQuota(out ulong totalBytes, out ulong availableBytes) => Steamworks.SteamRemoteStorage.GetQuota(out totalBytes, out availableBytes);
		}
	}
}
