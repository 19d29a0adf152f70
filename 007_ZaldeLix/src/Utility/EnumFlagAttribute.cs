/*
 * Inspector property attribute holding an optional enum name; the parameterless constructor leaves
 * it null.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public class EnumFlagAttribute : PropertyAttribute
	{
		public string enumName;

		public EnumFlagAttribute()
		{
		}

		public EnumFlagAttribute(string name)
		{
			enumName = name;
		}
	}
}
