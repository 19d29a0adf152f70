/*
 * A delegate counts as valid when static, when its target is not a Unity object, or when that
 * Unity object still exists.
 */
using System;

using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class DelegateExtensions
	{
		public static bool HasValidTarget(Delegate value) => value.IsStatic() || !(value.Target is UnityEngine.Object) || (UnityEngine.Object)value.Target != null;

		public static bool IsStatic(this Delegate value) => value.Method.IsStatic;
	}
}
