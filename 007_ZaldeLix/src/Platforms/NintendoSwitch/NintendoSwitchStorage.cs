using System.IO;
using ZaldeLix.Persistence;
namespace ZaldeLix.Platforms.NintendoSwitch
{
	/// <summary>
	/// An implementation of the Nintendo Switch Data Storage.
	/// </summary>
    public class NintendoSwitchStorage : FileSystemStorage
	{
		public NintendoSwitchStorage(string productName, DataLocality locality) : base(productName, locality)
		{
		}

		/// <summary>
		/// Store a string value along with its unique key.
		/// Note: This also saves the storage when the value was stored.
		/// </summary>
		/// <param name="key">The key associated with the value.</param>
		/// <param name="value">The value to store.</param>
		protected override bool SetStringInternal(string key, string value)
		{
			// The whole storage is saved after each successful set, so one write costs a full file
			// write.
			var result = base.SetStringInternal(key, value);
			if (result)
			{
				Save();
			}
			return result;
		}
		protected override Stream GetReadStream()
		{
			// A missing file returns null instead of letting the stream constructor throw.
			if (!NintendoSwitchManager.FileExists(FileName))
			{
				return null;
			}
			return new NintendoSwitchFileStream(FileName, FileAccess.Read);
		}

		protected override Stream GetWriteStream()
		{
			return new NintendoSwitchFileStream(FileName, FileAccess.Write);
		}
	}
}
