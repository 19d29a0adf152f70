/*
 * Maps Tag enum values to tag strings for comparison and GameObject lookup, using names cached
 * once from Enum.GetNames.
 */
using System;
using UnityEngine;

public static class TagUtility
{
    private static string[] TAG_NAMES;

    static TagUtility()
    {
        TAG_NAMES = Enum.GetNames(typeof (Tag));
    }
    
    public static bool TagEquals(this string stringTag, Tag tag)
    {
        // Indexing by the cast value holds only while Tag's values run 0, 1, 2… with no gaps.
        return stringTag == TAG_NAMES[(int)tag];
    }

    public static GameObject FindWithTag(Tag tag)
    {
        return GameObject.FindWithTag(TAG_NAMES[(int) tag]);
    }

    public static GameObject FindGameObjectWithTag(Tag tag)
    {
        return GameObject.FindGameObjectWithTag(TAG_NAMES[(int) tag]);
    }

    public static GameObject[] FindGameObjectsWithTag(Tag tag)
    {
        return GameObject.FindGameObjectsWithTag(TAG_NAMES[(int) tag]);
    }
}
