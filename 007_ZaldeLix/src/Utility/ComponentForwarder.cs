/*
 * Looks up components on other GameObjects listed in ForwardingTargets rather than on this one,
 * returning the first match or gathering every match from all listed objects.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace ZaldeLix.Utility
{
	public class ComponentForwarder : MonoBehaviour
	{
		public List<GameObject> ForwardingTargets;

		public T ForwardComponent<T>()
		{
			// Targets are searched in list order and the first hit wins; null or destroyed entries
			// are skipped.
			foreach (GameObject go in ForwardingTargets)
			{
				if (go != null)
				{
					T comp = go.GetComponent<T>();
					if (comp != null)
					{
						return comp;
					}
				}
			}

			return default;
		}

		public Component ForwardComponent(Type type)
		{
			foreach (GameObject go in ForwardingTargets)
			{
				if (go != null)
				{
					Component component = go.GetComponent(type);
					if (component != null)
					{
						return component;
					}
				}
			}

			return null;
		}

		public List<T> ForwardComponents<T>()
		{
			List<T> components = new List<T>();

			// As with the single lookups, null entries are skipped here.
			foreach (GameObject go in ForwardingTargets)
				if (go != null)
					components.AddRange(go.GetComponents<T>());

			return components;
		}
	}
}
