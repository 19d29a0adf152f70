/*
 * Registers a Unity object's readable invokables of bool, int, float and vector types with a
 * PlayScript environment, building one member per invokable.
 */
using System.Collections.Generic;
using ZaldeLix.PlayScript;
using ZaldeLix.Utility.PlayScript;
using UnityEngine;

using Environment = ZaldeLix.PlayScript.Environment;

namespace ZaldeLix.Utility.PlayScript
{
	public static class EnvironmentExtensions
	{
		public static bool AddInvokable (this Environment environment, UnityEngine.Object invokable)
		{
			bool changed = false;
			// The non-short-circuiting | runs all six Add calls even after one returns true. The
			// result is true if any call reported a change.
			return changed | environment.Add (GetAttributes (invokable, typeof (bool))) |
							 environment.Add (GetAttributes (invokable, typeof (int))) |
							 environment.Add (GetAttributes (invokable, typeof (float))) |
							 environment.Add (GetAttributes (invokable, typeof (Vector2))) |
							 environment.Add (GetAttributes (invokable, typeof (Vector3))) |
							 environment.Add (GetAttributes (invokable, typeof (Vector4)));
		}

		private static IEnumerable<IEnvironmentMember> GetAttributes (UnityEngine.Object target, System.Type returnType)
		{
			// The sequence is lazy, so this attribute lookup runs only when Add enumerates it.
			foreach (InvokableVariableAttribute invokable in InvokableAttribute.GetInvokables (target.GetType (), returnType, VariableAccess.Read))
			{
				yield return EnivonrmentMemberInvokeUtility.Create (target, invokable.Name, returnType.GetAssigneeType ());
			}
		}
	}
}
