using System.Runtime.CompilerServices;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// ToValue always returns default(U); enumValue is stored but never read.
	/// </summary>
	public struct EnumConverter<T,U> where T : struct where U : struct{

		T enumValue;
		U value;

		EnumConverter (T enumValue)
		{
			value = default(U);
			this.enumValue = enumValue;
		}

		public static U ToValue (T enumValue) {
			return new EnumConverter<T,U> (enumValue).value;
		}
	}
}
