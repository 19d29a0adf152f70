/*
 * Enum helpers over structs implementing IConvertible: validity checks, snapping to a defined
 * value, bit-mask tests and case-insensitive parsing. The first two log an error and return false
 * or default when T is not an enum.
 */
using System;
using System.Globalization;

using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class EnumUtility
	{
		public static bool IsValid<T>(T value) where T : struct, IConvertible
		{
			if (!typeof(T).IsEnum)
			{
				Debug.LogErrorFormat("{0} is not of type Enum.", typeof(T).Name);
				return false;
			}

			return Enum.IsDefined(typeof(T), value);
		}

		public static T GetNearestValid<T>(this T value) where T : struct, IConvertible
		{
			if (!typeof(T).IsEnum)
			{
				Debug.LogErrorFormat("{0} is not of type Enum.", typeof(T).Name);
				return default;
			}

			if (Enum.IsDefined(typeof(T), value))
			{
				return value;
			}

			T[] values = Enum.GetValues(typeof(T)) as T[];
			int target = value.ToInt32(CultureInfo.InvariantCulture);
			
			T result = default;
			int distance = int.MaxValue;
			// Scans every defined value by integer distance; the strict comparison keeps the first
			// in GetValues order on a tie. With values 0, 4, 10, input 6 gives 4 and input 2 gives
			// 0.
			for (int i = 0; i < values.Length; i++)
			{
				int diff = Mathf.Abs(values[i].ToInt32(CultureInfo.InvariantCulture) - target);
				if (diff < distance)
				{
					distance = diff;
					result = values[i];
				}
			}

			return result;
		}

		/// <summary>
		/// Ors the states into one mask: with flags 1, 2, 4, value 3 against state 4 is false, and
		/// zero-valued states add nothing.
		/// </summary>
		public static bool IsAny<T>(T value, params T[] states) where T : struct, IConvertible => (value.ToInt32(CultureInfo.InvariantCulture) & ToMask(states)) != 0;

		public static int ToMask<T>(params T[] states) where T : struct, IConvertible
		{
			int mask = 0;
			for (int i = 0; i < states.Length; i++)
				mask |= states[i].ToInt32(CultureInfo.InvariantCulture);

			return mask;
		}

		public static bool TryParse<T>(this String value, out T enumValue) where T : struct, IConvertible
		{
			enumValue = default;

			try
			{
				// ignoreCase is true; any failure, including a null or unknown name, returns
				// false.
				enumValue = (T)Enum.Parse(typeof(T), value, true);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
