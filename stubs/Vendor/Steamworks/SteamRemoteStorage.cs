// Stand-in for Steamworks.SteamRemoteStorage (Steamworks.NET, Steam Cloud files): plain in-memory file store, no Steam client.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		/// <summary>
		/// Lives only in this process's memory, so files vanish when it exits, whereas Steam Cloud
		/// keeps them.
		/// </summary>
		private static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		public static bool FileExists(string pchFile)
		{
			lock (files) return files.ContainsKey(pchFile);
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			var copy = new byte[cubData];
			Array.Copy(pvData, copy, cubData);
			lock (files) files[pchFile] = copy;
			return true;
		}

		public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
		{
			byte[] data;
			lock (files) if (!files.TryGetValue(pchFile, out data)) return 0;
			var count = Math.Min(cubDataToRead, data.Length);
			Array.Copy(data, pvData, count);
			return count;
		}

		public static int GetFileSize(string pchFile)
		{
			byte[] data;
			lock (files) return files.TryGetValue(pchFile, out data) ? data.Length : 0;
		}

		public static bool GetQuota(out ulong pnTotalBytes, out ulong puAvailableBytes)
		{
			pnTotalBytes = 0;
			puAvailableBytes = 0;
			return false;
		}
	}
}
