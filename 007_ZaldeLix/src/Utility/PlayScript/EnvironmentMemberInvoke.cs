/*
 * Wraps a readable invokable on a Unity object as a parameterless PlayScript environment member.
 * The generic base takes the member's name from the invokable name, its return type from T and its
 * description from the invokable attribute. Each typed subclass only reads the current value
 * through its target and wraps it in a PlayScriptValue, and EnivonrmentMemberInvokeUtility picks
 * the subclass.
 */
using System;
using System.Text;
using ZaldeLix.PlayScript;
using UnityEngine;
using Environment = ZaldeLix.PlayScript.Environment;

namespace ZaldeLix.Utility.PlayScript
{
	public abstract class EnvironmentMemberInvoke<T> : EnvironmentMember
	{
		private const string ORIGIN = "Invokable Target";

		public override string Description
		{
			// The description is looked up again on every read, using the target object's runtime
			// type.
			get { return InvokableAttribute.GetInvokable(Target.target.GetType (), Target.invokable).Description; }
		}

		public override PlayScriptValueType ReturnType
		{
			get { return typeof(T).GetAssignerType (); }
		}

		public override  PlayScriptParameterList Parameters
		{
			// No parameter list is declared, and every Invoke below ignores its parameters
			// argument.
			get { return null; }
		}

		public InvokePropertyTarget<T> Target
		{
			get;
			private set;
		}

		public EnvironmentMemberInvoke (InvokePropertyTarget<T> target) : base (ToValidIdentifier (target.invokable), ORIGIN, null)
		{
			Target = target;
		}

		/// <summary>
		/// Keeps ASCII letters and digits, turns spaces into underscores and drops everything else.
		/// A digit gets a leading underscore only while nothing has been emitted yet, because the
		/// flag never returns to true. For example, "2nd Max Speed" becomes "_2nd_Max_Speed", and
		/// an empty or fully dropped name becomes "_".
		/// </summary>
		private static string ToValidIdentifier (string name)
		{
			char SPACE_CHARACTER = ' ';
			char REPLACEMENT_CHARACTER = '_';
			
			bool lastWasValid = true;
			StringBuilder builder = new StringBuilder ();
			
			foreach (char c in name)
			{
				if (c == SPACE_CHARACTER)
				{
					builder.Append (REPLACEMENT_CHARACTER);
					lastWasValid = false;
				}
				else if (char.IsDigit (c))
				{
					if (lastWasValid)
					{
						builder.Append (REPLACEMENT_CHARACTER);
					}

					builder.Append (c);
					lastWasValid = false;
				}
				else if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
				{
					builder.Append (c);
					lastWasValid = false;
				}
			}

			if (builder.Length < 1)
			{
				builder.Append (REPLACEMENT_CHARACTER);
			}

			return builder.ToString ();
		}
	}

	public class EnvironmentMemberInvokeBool : EnvironmentMemberInvoke<bool>
	{
		public EnvironmentMemberInvokeBool (InvokePropertyTarget<bool> target) : base (target)
		{ }

		/// <summary>
		/// Ignores parameters and returns the target's value at call time; the subclasses below do
		/// the same for their own types.
		/// </summary>
		public override PlayScriptValue Invoke (PlayScriptParameterValueList parameters)
		{
			return new PlayScriptValue (Target.Get());
		}
	}

	public class EnvironmentMemberInvokeFloat : EnvironmentMemberInvoke<float>
	{
		public EnvironmentMemberInvokeFloat (InvokePropertyTarget<float> target) : base (target)
		{ }

		public override PlayScriptValue Invoke (PlayScriptParameterValueList parameters)
		{
			return new PlayScriptValue (Target.Get ());
		}
	}

	public class EnvironmentMemberInvokeInt : EnvironmentMemberInvoke<int>
	{
		public EnvironmentMemberInvokeInt (InvokePropertyTarget<int> target) : base (target)
		{ }

		public override PlayScriptValue Invoke (PlayScriptParameterValueList parameters)
		{
			return new PlayScriptValue (Target.Get ());
		}
	}

	public class EnvironmentMemberInvokeVector2 : EnvironmentMemberInvoke<Vector2>
	{
		public EnvironmentMemberInvokeVector2 (InvokePropertyTarget<Vector2> target) : base (target)
		{ }

		public override PlayScriptValue Invoke (PlayScriptParameterValueList parameters)
		{
			return new PlayScriptValue (Target.Get ());
		}
	}

	public class EnvironmentMemberInvokeVector3 : EnvironmentMemberInvoke<Vector3>
	{
		public EnvironmentMemberInvokeVector3 (InvokePropertyTarget<Vector3> target) : base (target)
		{ }

		public override PlayScriptValue Invoke (PlayScriptParameterValueList parameters)
		{
			return new PlayScriptValue (Target.Get ());
		}
	}

	public class EnvironmentMemberInvokeVector4 : EnvironmentMemberInvoke<Vector4>
	{
		public EnvironmentMemberInvokeVector4 (InvokePropertyTarget<Vector4> target) : base (target)
		{ }

		public override PlayScriptValue Invoke (PlayScriptParameterValueList parameters)
		{
			return new PlayScriptValue (Target.Get());
		}
	}
}
