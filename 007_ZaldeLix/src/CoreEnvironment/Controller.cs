/*
 * Lists the connected joystick names as one string, each wrapped in brackets and separated by
 * single spaces. It returns the NONE marker when Unity reports no joysticks.
 */
using System;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ZaldeLix.CoreEnvironment
{
	[System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "No.")]
	public static class Controller
	{
		public const string NONE = "[NONE]";

		public static string GetConnectedControllers ()
		{
			string[] controllers = Input.GetJoystickNames ();

			if (controllers == null || controllers.Length < 1)
			{
				return NONE;
			}

			// Seeding the builder with the first name puts separators only between entries, e.g.
			// names A and B give "[A] [B]".
			StringBuilder stringBuilder = new StringBuilder (string.Format("[{0}]", controllers[0]));
			for (int i = 1; i < controllers.Length; i ++)
			{
				stringBuilder.Append (' ');
				stringBuilder.AppendFormat ("[{0}]", controllers[i]);
			}

			return stringBuilder.ToString ();
		}
	}
}
