/*
 * Small array helpers. IndexOf does a linear scan that Contains builds on, GetRandomElement picks
 * an index with Unity's Random, and SelectionSort sorts in place by recursing once per position
 * from the given offset. IsInRange and ClampIndex check or bound an index.
 */
using System;

public static class ArrayExtensions
{
    public static int IndexOf<T>(this T[] array, T value)
    {
        for (var i = 0; i < array.Length; i++)
        {
            // The static object.Equals is used, so a null element matches a null value and value
            // types are compared by their own Equals.
            if (Equals(array[i], value))
            {
                return i;
            }
        }
        return -1;
    }

    public static bool Contains<T>(this T[] array, T value)
    {
        return array.IndexOf(value) != -1;
    }

    public static T GetRandomElement<T>(this T[] array)
    {
        // A null or empty array gives default(T) instead of throwing, so the caller cannot tell
        // this case from a stored default value.
        if (array == null || array.Length < 1)
            return default(T);

        // The int overload of Range leaves out the maximum, so the index is always between 0 and
        // Length - 1.
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static void SelectionSort<T>(this T[] array) where T : IComparable<T>
    {
        array.SelectionSort(0);
    }

    public static void SelectionSort<T>(this T[] array, int offset) where T : IComparable<T>
    {
        // Each call moves the smallest remaining element to offset and then recurses with offset +
        // 1. Sorting n elements therefore nests about n calls, and the recursion ends once offset
        // reaches the end.
        if(offset < 0 || offset >= array.Length)
            return;

        T minValue = default(T);
        var minIndex = -1;
        for(var i = offset; i < array.Length; i++)
        {
            var element = array[i];
            // The first element scanned always seeds the minimum. A null element found later is
            // taken as the new minimum right away.
            if (minIndex < 0 || element == null || element.CompareTo(minValue) < 0)
            {
                minValue = element;
                minIndex = i;
            }
        }

        // This swaps the minimum into place. For [3,1,2] at offset 0, the minimum 1 is at index 1,
        // which gives [1,3,2] before the call for offset 1.
        array[minIndex] = array[offset];
        array[offset] = minValue;
        SelectionSort(array, offset + 1);
    }

    public static bool IsInRange<T>(this T[] array, int index)
    {
        return array != null && index >= 0 && index < array.Length;
    }

    /// <summary>
    ///     Clamps an index so it is in range of the array
    /// </summary>
    /// <param name="array">Array to clamp</param>
    /// <param name="index">Index to clamp</param>
    /// <returns>Index in range</returns>
    static int ClampIndex<T>(this T[] array, int index)
    {
        // For an array of length 4, index 7 gives 3, -2 gives 0 and 2 stays 2.
        if (index >= 0)
        {
            if (index <= array.Length - 1) return index;
            else return index = array.Length - 1;
        }
        else // negative index
        {
            return index = 0;
        }
    }
}
