/*
 * Collects validation failures as text in a StringBuilder that is created only when the first
 * check fails, with one message per line. Each check takes the builder, which may be null, and
 * appends a formatted message through AddToBuilderFormat only when its condition fails. It then
 * returns the builder, so callers chain checks by reassigning the result. If the caller starts
 * with null, a null result means no check failed. IsNull counts destroyed Unity objects as null,
 * so missing references and destroyed components and assets are reported alike.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZaldeLix.Utility.EnumeratorExtensions;
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class ErrorCheckUtility
	{
		private const string MISSING_TYPE_FORMAT = "Missing {0}";
		private const string INVALID_TYPE_FORMAT = "Invalid {0}";
		private const string NOT_EMPTY = "{0} must be not empty";
		private const string MUST_BE_POSITIVE_FORMAT = "{0} must be positve";
		private const string HAS_PROPERTY = "{0} has property {1}";
		private const string MUST_HAVE_ENTRY = "{0} must have at least one entry";
		private const string HAS_NULL_ENTRY = "One or more entries of {0} is null";
		private const string MUST_BE_TYPE = "{0} is not assignable from {1}";

		#region Extended Curve
		/// <summary>
		/// Only curves that use an AnimationCurve are checked. Without StretchTime the curve is
		/// evaluated at the raw t, so its keys must span 0 to 1. For example, keys at times 0.2 and
		/// 1 fail because the first time is above zero. With StretchTime only a non-empty key list
		/// is required.
		/// </summary>
		public static StringBuilder AddToBuilder(StringBuilder builder,ExtendedCurve extendedCurve)
		{
			if (extendedCurve.useAnimationCurve)
			{
				if ((extendedCurve.animationCurveSettings & ExtendedCurve.AnimationCurveSettings.StretchTime) == 0)
				{
					// Zero keys and one key both fall to the else branch.
					if (extendedCurve.animationCurve.keys.Length > 1)
					{
						Keyframe[] frames = extendedCurve.animationCurve.keys;
						if (frames[0].time > 0 || frames[frames.Length - 1].time < 1)
						{
							builder = AddToBuilderFormat(builder, "Keyframes must cover time from zero to one without time stretching.");
						}
					}
					else
					{
						builder =
							AddToBuilderFormat(builder, "Add least two keyframes are required without time stretching.");
					}
				}
				else
				{
					builder = ErrorCheck(builder, extendedCurve.animationCurve);
				}
			}
			return builder;
		}

		public static StringBuilder ErrorCheck(StringBuilder builder, AnimationCurve animationCurve)
		{
			if (animationCurve.keys.Length < 1)
				builder = AddToBuilderFormat(builder, "Animation Curve needs at least one key.");
			return builder;
		}
		#endregion

		#region Unique
		/// <summary>
		/// Starts from no builder, so it returns null when every selected key is distinct.
		/// </summary>
		public static StringBuilder AddToBuilderUnique<T, U>(this IEnumerable<T> elements, Func<T, U> selector)
		{
			return AddToBuilderUnique(null, elements, selector);
		}
		/// <summary>
		/// Groups the elements by selector key. For each key shared by two or more elements it adds
		/// one message naming those elements and the key. For example, names a, b, a give one
		/// message for key a.
		/// </summary>
		public static StringBuilder AddToBuilderUnique<T, U>(StringBuilder builder,IEnumerable<T> elements, Func<T, U> selector)
		{
			if (!IsUnique(elements, selector, out var checks))
			{
				foreach (var check in checks)
				{
					if (check.Value != null && check.Value.Count > 1)
						builder = AddToBuilderFormat(builder, HAS_PROPERTY, check.Value.ToElementString(), check.Key);
				}
			}

			return builder;
		}
		static private bool IsUnique<T, U>(IEnumerable<T> elements, Func<T, U> selector,
			out Dictionary<U, List<T>> checks)
		{
			// With an empty sequence, checks stays null and the result is true, so the caller
			// never iterates it.
			checks = default;
			bool isUnique = true;
			foreach (T element in elements)
				isUnique &= AddToChecks(element, ref checks, selector);
			return isUnique;
		}
		static private bool AddToChecks<T, U>(T element, ref Dictionary<U, List<T>> checks, Func<T, U> selector)
		{
			if (checks == null)
				checks = new Dictionary<U, List<T>>();

			// The selected key must not be null, because Dictionary lookups throw on a null key.
			U value = selector(element);
			if (!checks.TryGetValue(value, out List<T> list) || list == null)
			{
				list = new List<T>();
				checks[value] = list;
			}
			list.Add(element);
			//Means value show up more than once, So not unique
			return list.Count <= 1;
		}
		#endregion

		#region Not Null
		/// <summary>
		/// Without a name, the message uses the static type name. For example, a null value of type
		/// Texture gives "Missing Texture".
		/// </summary>
		public static StringBuilder AddToBuilderNotNull<T>(this StringBuilder builder, T value, string name = null)
		{
			if (IsNull(value))
			{
				string displayName = name ?? ToDisplayName(typeof(T));
				builder = AddToBuilderFormat(builder, MISSING_TYPE_FORMAT, displayName);
			}
			return builder;
		}

		private static string ToDisplayName(Type type)
		{
			return type.Name;
		}
		#endregion

		/// <summary>
		/// When builder is null or empty, value itself is returned, so both references then share
		/// one instance. Otherwise value's whole text is appended as one more line.
		/// </summary>
		public static StringBuilder AddToBuilder(this StringBuilder builder, StringBuilder value)
		{
			if (value != null && value.Length > 0)
			{
				if (builder == null || builder.Length == 0)
					builder = value;
				else
					builder = AddToBuilderFormat(builder, value.ToString());
			}
			return builder;
		}
		public static StringBuilder AddToBuilderNotNullOrEmpty(this StringBuilder builder, string value, string name)
		{
			if (value.IsNullOrWhiteSpace())
				builder = AddToBuilderFormat(builder, NOT_EMPTY, name);
			return builder;
		}
		/// <summary>
		/// The null check runs first, so the object's own ErrorCheck is called only on a live
		/// object; a missing one adds just "Missing T".
		/// </summary>
		public static StringBuilder AddToBuilder<T>(this StringBuilder builder, T errorCheck) where T : IErrorCheck
		{
			builder = AddToBuilderNotNull(builder, errorCheck);
			if (!IsNull(errorCheck))
				builder = errorCheck.ErrorCheck(builder);
			return builder;
		}
		public static StringBuilder AddToBuilderTypeAssignableFrom(StringBuilder builder, Type variableType, Type valueType)
		{
			// Problems go to a separate builder so the assignability test runs only when both
			// types exist. No name is passed, so a null type is reported as "Missing Type".
			StringBuilder subBuilder = null;
			if (variableType == null)
				subBuilder = AddToBuilderNotNull(subBuilder, variableType);
			if (valueType == null)
				subBuilder = AddToBuilderNotNull(subBuilder, valueType);
			if (subBuilder == null && !variableType.IsAssignableFrom(valueType))
				subBuilder = AddToBuilderFormat(subBuilder, MUST_BE_TYPE, variableType.Name, valueType.Name);
			builder = AddToBuilder(builder, subBuilder);
			return builder;
		}
		public static StringBuilder AddToBuilderEnum<T>(this StringBuilder builder, T value) where T : struct, IConvertible
		{
			// A T that is not an enum is never checked.
			if (typeof(T).IsEnum && !EnumUtility.IsValid(value))
				builder = AddToBuilderFormat(builder, INVALID_TYPE_FORMAT, ToDisplayName(typeof(T)));
			return builder;
		}

		/// <summary>
		/// Passes once any entry is non-null; a null array, an empty array and an all-null array
		/// all get the same message.
		/// </summary>
		public static StringBuilder AddToBuilderHasEntry<T>(StringBuilder builder, T[] array, string name)
			where T : class
		{
			if (array == null || array.Length < 1)
				return AddToBuilderFormat(builder, MUST_HAVE_ENTRY, name);
			foreach (var t in array)
			{
				if (t != null)
					return builder;
			}
			return AddToBuilderFormat(builder, MUST_HAVE_ENTRY, name);
		}
		/// <summary>
		/// Null and empty arrays pass here; AddToBuilderHasEntry covers that case. At most one
		/// message is added, however many entries are null.
		/// </summary>
		public static StringBuilder AddToBuilderNoMissingEntry<T>(StringBuilder builder, T[] array, string name)
		where T : class
		{
			if (array != null && array.Length > 0)
			{
				foreach (var t in array)
				{
					if (t == null)
						return AddToBuilderFormat(builder, HAS_NULL_ENTRY, name);
				}
			}
			return builder;
		}
		public static StringBuilder AddToBuilderPositiveOrZero(StringBuilder builder, float value, string name)
		{
			// Zero is accepted explicitly, and everything else is left to MathUtility.IsPositive;
			// the message is the same one used by the strict check.
			if (!MathUtility.IsPositive(value) && value != 0f)
				builder = AddToBuilderFormat(builder, MUST_BE_POSITIVE_FORMAT, name);
			return builder;
		}
		public static StringBuilder AddToBuilderPositiveOrZero(StringBuilder builder, int value, string name)
		{
			if (value < 0)
				builder = AddToBuilderFormat(builder, MUST_BE_POSITIVE_FORMAT, name);
			return builder;
		}
		public static StringBuilder AddToBuilderPositive(this StringBuilder builder, float value, string name)
		{
			if (!MathUtility.IsPositive(value))
				builder = AddToBuilderFormat(builder, MUST_BE_POSITIVE_FORMAT, name);
			return builder;
		}
		/// <summary>
		/// The first message creates the builder with no leading break, and later ones call
		/// AppendLine first, so the text never ends with a line break.
		/// </summary>
		public static StringBuilder AddToBuilderFormat(this StringBuilder builder, string format, params object[] args)
		{
			if (builder == null)
				builder = new StringBuilder();
			else
				builder.AppendLine();
			builder.AppendFormat(format, args);
			return builder;
		}

		public static bool IsNull(object obj)
		{
			// Unity overloads == on UnityEngine.Object so that a destroyed object equals null,
			// which a plain reference check on object would miss.
			return obj == null || obj is UnityEngine.Object uObject && uObject == null;
		}
		/// <summary>
		/// Returns true for 0 through length - 1; a zero or negative length always gives false.
		/// </summary>
		public static bool InIndexRange(int value, int length)
		{
			return value >= 0 && value < length;
		}
	}
}
