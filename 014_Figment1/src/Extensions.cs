/*
 * Depth-first search of a transform and all its descendants, returning the first one whose name
 * matches, or null.
 */
using UnityEngine;

public static class Extensions
{
    public static Transform Search(this Transform target, string name)
    {
        if (target.name == name) return target;
        for (int i = 0; i < target.childCount; ++i)
        {
            var result = Search(target.GetChild(i), name);
            if (result != null) return result;
        }
        return null;
    }
}
