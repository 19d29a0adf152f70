using System;

namespace ZaldeLix.Utility
{
	[Flags]
	public enum VariableAccess
	{
		None = 0,
		/// <summary>
		/// Flags, so ReadWrite holds both bits and passes both CanRead and CanWrite.
		/// </summary>
		Read = 1 << 0,
		Write = 1 << 1,
		ReadWrite = Read | Write
	}

	public static class VariableAccessExtensions
	{
		public static bool CanRead(this VariableAccess propertyAccess)
		{
			return Contains(propertyAccess, VariableAccess.Read);
		}

		public static bool CanWrite(this VariableAccess propertyAccess)
		{
			return Contains(propertyAccess, VariableAccess.Write);
		}

		/// <summary>
		/// True if any bit of flags is set in the mask.
		/// </summary>
		private static bool Contains(VariableAccess mask, VariableAccess flags)
		{
			return ((mask & flags) != 0);
		}
	}
}
