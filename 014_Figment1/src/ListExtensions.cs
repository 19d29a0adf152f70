using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class contains extensions for IList and List.
/// They can be used if they are part of an array that is directly serialized by Unity.
/// DO NOT serialize IList or List instances directly, as Unity will generate additional boxed types from their
/// mere presence filling up the method pool.
/// DO NOT use generic extensions with types that are not part of the project!
/// </summary>
public static class ListExtensions
{
	/// <summary>
	/// Sorts the given list.
	/// The sorting algorithm used is SelectionSort.
	/// </summary>
	public static void SelectionSort<T> (this IList<T> list) where T : IComparable<T>
	{
		// Recurses once per element, so call depth grows with list length.
		list.SelectionSort (0);
	}

	/// <summary>
	/// Sorts the given list.
	/// The sorting algorithm used is SelectionSort.
	/// </summary>
	public static void SelectionSort<T> (this IList<T> list, int offset) where T : IComparable<T>
	{
		// Bounds Checking
		if (offset < 0 || offset >= list.Count)
		{
			return;
		}

		// Local Variables
		T swapIndexValue = default (T);
		int swapIndex    = -1;

		// Finding the smallest T
		int i;
		for (i = offset; i < list.Count; i++)
		{
			T element = list[i];
			// A null element always wins the comparison, so nulls are moved toward the front; the
			// value is never compared when it is null.
			if (swapIndex < 0 || element == null || element.CompareTo (swapIndexValue) < 0)
			{
				swapIndexValue = element;
				swapIndex      = i;
			}
		}

		// Swapping
		list[swapIndex] = list[offset];
		list[offset]    = swapIndexValue;

		// Iteration
		list.SelectionSort (offset + 1);
	}

	/// <summary>
	/// Uses the element's own Equals; a null element in the list throws instead of matching.
	/// </summary>
	public static bool AOTContains<T> (this IList<T> list, T element)
	{
		foreach (T item in list)
		{
			if (item.Equals (element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains<T> (this List<T> list, T element)
	{
		foreach(T item in list)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Typed overloads exist so the lookup compiles without generic instantiation for these element
	/// types.
	/// </summary>
	public static bool AOTContains (this List<GameObject> list, GameObject element)
	{
		foreach(GameObject item in list)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains (this List<int> list, int element)
	{
		foreach(int item in list)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains (this List<IHarmable> list, IHarmable element)
	{
		foreach(IHarmable item in list)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains (this List<Resolution> list, Resolution element)
	{
		foreach(Resolution item in list)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The element is passed by ref only to avoid copying the struct; it is not modified.
	/// </summary>
	public static bool AOTContains (this List<DialogueManager.ActiveEntry> list, ref DialogueManager.ActiveEntry element)
	{
		foreach(DialogueManager.ActiveEntry item in list)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	// Array Extensions

	public static bool AOTContains (this float[] arr, float element)
	{
		foreach(float item in arr)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains (this RuntimePlatform[] arr, RuntimePlatform element)
	{
		foreach(RuntimePlatform item in arr)
		{
			if(item.Equals(element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains (this Collider[] arr, Collider element)
	{
		foreach (Collider item in arr)
		{
			if (item.Equals (element))
			{
				return true;
			}
		}
		return false;
	}

	public static bool AOTContains (this SceneIdentifier[] arr, SceneIdentifier element)
	{
		foreach (SceneIdentifier item in arr)
		{
			if (item.Equals (element))
			{
				return true;
			}
		}
		return false;
	}

    public static bool AOTContains(this List<InventoryItemType> list, InventoryItemType element)
    {
        foreach(InventoryItemType item in list)
        {
            if(item.Equals(element))
            {
                return true;
            }
        }
        return false;
    }
}
