/*
 * Reflection helpers for inspector buttons: InspectorButtonAttribute marks methods and supplies a
 * label and tooltip, while InspectorButtonConditionAttribute marks fields, properties or methods
 * with a method name and an invert flag. Each class scans a type once, pairs every attribute
 * instance with its member, and caches the pairs per type in a static dictionary. Later lookups
 * for that type return the same ReadOnlyArray, so the attribute instances inside persist, which is
 * what lets GetGUIContent keep its memo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

namespace ZaldeLix.Utility
{
	[AttributeUsage(AttributeTargets.Method)]
	public class InspectorButtonAttribute : Attribute
	{
		/// <summary>
		/// Filled lazily by GetInspectorButtonMethods; entries are never removed, so each type is
		/// scanned once for as long as this static field lives.
		/// </summary>
		private static readonly Dictionary<Type, ReadOnlyArray<KeyValuePair<InspectorButtonAttribute, MethodInfo>>> ATTRIBUTE_TO_METHOD =
			new Dictionary<Type, ReadOnlyArray<KeyValuePair<InspectorButtonAttribute, MethodInfo>>>();

		/// <summary>
		/// cachedMethod and guiContent together memoize the label for the last method passed to
		/// GetGUIContent.
		/// </summary>
		private MethodInfo cachedMethod;
		private GUIContent guiContent;

		private InspectorButtonConditionAttribute[] conditions;

		public string Name { get; private set; }
		public string Description { get; private set; }
		public PlayTime Bindings { get; private set; }

		private InspectorButtonConditionAttribute[] Conditions
		{
			get
			{
				_ = conditions;

				return conditions;
			}
		}

		public bool IsEnabled => IsBindingActive && IsValid;

		private bool IsBindingActive => true;
		private bool IsValid => true;

		/// <summary>
		/// Description comes first, so a single string argument sets the tooltip, not the label.
		/// </summary>
		public InspectorButtonAttribute(string description = null, string name = null, PlayTime bindings = PlayTime.Default)
		{
			Name = name;
			Description = description;
			Bindings = bindings;
		}

		/// <summary>
		/// Label falls back to the method name and tooltip to DeclaringType.Method; a new
		/// GUIContent is built only when the method differs from the cached one, so repeat calls
		/// return the same object.
		/// </summary>
		public GUIContent GetGUIContent(MethodInfo method)
		{
			if (cachedMethod != method)
			{
				guiContent = new GUIContent(
					string.IsNullOrEmpty(Name) ? method.Name : Name,
					string.IsNullOrEmpty(Description) ? method.DeclaringType.Name + "." + method.Name : Description
				);

				cachedMethod = method;
			}

			return guiContent;
		}

		public static ReadOnlyArray<KeyValuePair<InspectorButtonAttribute,MethodInfo>> GetInspectorButtonMethods(Type type)
		{
			if (!ATTRIBUTE_TO_METHOD.TryGetValue(type, out ReadOnlyArray<KeyValuePair<InspectorButtonAttribute, MethodInfo>> methods))
			{
				methods = new ReadOnlyArray<KeyValuePair<InspectorButtonAttribute, MethodInfo>>(InternalGetInspectorButtonMethods(type));
				ATTRIBUTE_TO_METHOD.Add(type, methods);
			}

			return methods;
		}

		private static KeyValuePair<InspectorButtonAttribute, MethodInfo>[] InternalGetInspectorButtonMethods(Type type)
		{
			// FlattenHierarchy adds public and protected static members of base classes; private
			// methods declared in base classes are not returned.
			MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod);

			List<KeyValuePair<InspectorButtonAttribute, MethodInfo>> result =
				new List<KeyValuePair<InspectorButtonAttribute, MethodInfo>>(methods.Length);

			foreach (MethodInfo method in methods)
			{
				// inherit is false, so an override does not pick up an attribute placed only on
				// the base method.
				object[] attributes = method.GetCustomAttributes(typeof(InspectorButtonAttribute), false);
				foreach (InspectorButtonAttribute attribute in attributes)
				{
					if (attribute != null)
					{
						result.Add(new KeyValuePair<InspectorButtonAttribute, MethodInfo>(attribute, method));
					}
				}
			}

			return result.ToArray();
		}
	}

	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
	public class InspectorButtonConditionAttribute : Attribute
	{
		private static readonly Dictionary<Type, ReadOnlyArray<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>>> ATTRIBUTE_TO_MEMBER =
			new Dictionary<Type, ReadOnlyArray<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>>>();

		public string MethodName { get; private set; }
		public bool Invert { get; private set; }

		public InspectorButtonConditionAttribute(string methodName, bool invert = false)
		{
			MethodName = methodName;
			Invert = invert;
		}

		public static ReadOnlyArray<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>> GetInspectorButtonConditions(Type type)
		{
			if (!ATTRIBUTE_TO_MEMBER.TryGetValue(type, out ReadOnlyArray<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>> members))
			{
				members = new ReadOnlyArray<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>>(InternalGetInspectorButtonConditions(type));
				ATTRIBUTE_TO_MEMBER.Add(type, members);
			}

			return members;
		}

		private static KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>[] InternalGetInspectorButtonConditions(Type type)
		{
			// Scans every member kind; AttributeUsage keeps the condition attribute to fields,
			// properties and methods.
			MemberInfo[] methods = type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod);

			List<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>> result =
				new List<KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>>(methods.Length);

			foreach (MemberInfo method in methods)
			{
				object[] attributes = method.GetCustomAttributes(typeof(InspectorButtonConditionAttribute), false);
				foreach (InspectorButtonConditionAttribute attribute in attributes)
				{
					if (attribute != null)
					{
						result.Add(new KeyValuePair<InspectorButtonConditionAttribute, MemberInfo>(attribute, method));
					}
				}
			}

			return result.ToArray();
		}
	}
}
