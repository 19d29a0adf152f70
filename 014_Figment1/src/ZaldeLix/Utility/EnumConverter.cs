using System.Runtime.CompilerServices;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// ToValue returns enumValue converted to its numeric value of type U.
	/// </summary>
	public struct EnumConverter<T,U> where T : struct where U : struct{

		T enumValue;
		U value;

		EnumConverter (T enumValue)
		{
			value = (U)System.Convert.ChangeType(enumValue, typeof(U));
			this.enumValue = enumValue;
		}

		public static U ToValue (T enumValue) {
			return new EnumConverter<T,U> (enumValue).value;
		}
	}
}
