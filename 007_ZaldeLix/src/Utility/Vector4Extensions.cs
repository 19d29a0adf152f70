/*
 * Adds extension methods that copy chosen components of a Vector4 into a new Vector2 or Vector3.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class Vector4Extensions
	{
		#region Methods
		public static Vector2 xy(this Vector4 vector)
		{
			return new Vector2(vector.x, vector.y);
		}
		public static Vector2 zw(this Vector4 vector)
		{
			return new Vector2(vector.z, vector.w);
		}
		public static Vector3 xyz(this Vector4 vector)
		{
			return new Vector3(vector.x, vector.y, vector.z);
		}
		#endregion
	}
}
