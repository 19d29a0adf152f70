/*
 * Builds the environment member that matches a PlayScript value type and wires it to a property
 * target holding the object and the invokable name. Six value types are supported.
 */
using System;
using ZaldeLix.PlayScript;
using UnityEngine;

namespace ZaldeLix.Utility.PlayScript
{
	public static class EnivonrmentMemberInvokeUtility
	{
		public static EnvironmentMember Create (UnityEngine.Object target, string invokable, PlayScriptValueType returnType)
		{
			// Each case pairs the member class and the property-target class of the same value
			// type, and gives both the same object and invokable name.
			switch (returnType)
			{
				case PlayScriptValueType.Bool:
					return new EnvironmentMemberInvokeBool (new InvokeBoolPropertyTarget ()
					{
						invokable = invokable,
						target = target,
					});

				case PlayScriptValueType.Int:
					return new EnvironmentMemberInvokeInt (new InvokeIntPropertyTarget ()
					{
						invokable = invokable,
						target = target,
					});

				case PlayScriptValueType.Float:
					return new EnvironmentMemberInvokeFloat (new InvokeFloatPropertyTarget ()
					{
						invokable = invokable,
						target = target,
					});

				case PlayScriptValueType.Vector2:
					return new EnvironmentMemberInvokeVector2 (new InvokeVector2PropertyTarget ()
					{
						invokable = invokable,
						target = target,
					});

				case PlayScriptValueType.Vector3:
					return new EnvironmentMemberInvokeVector3 (new InvokeVector3PropertyTarget ()
					{
						invokable = invokable,
						target = target,
					});

				case PlayScriptValueType.Vector4:
					return new EnvironmentMemberInvokeVector4 (new InvokeVector4PropertyTarget ()
					{
						invokable = invokable,
						target = target,
					});

				// Any other value type throws NotSupportedException naming that type, so callers
				// must pass one of the six listed.
				default:
					throw new NotSupportedException (string.Format("EnvironmentMember does not support type {0}", returnType));
			}
		}
	}
}
