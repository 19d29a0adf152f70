/*
 * Reads the product name, version and Unity version from Application on each access. BuildGuid
 * always returns the UNKNOWN_BUILD_ID constant.
 */
using UnityEngine;

namespace ZaldeLix.CoreEnvironment
{
	public static class Product
	{
		public const string UNKNOWN_BUILD_ID = "UNKNOWN_BUILD";

		public static string ProductName
		{
			get { return Application.productName; }
		}

		public static string BuildGuid
		{
			get { return UNKNOWN_BUILD_ID; }
		}

		public static string ProductVersion
		{
			get { return Application.version; }
		}

		public static string UnityVersion
		{
			get { return Application.unityVersion; }
		}
	}
}
