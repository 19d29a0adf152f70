using System;

public static class DelegateExtensions
{
    /// <summary>
    /// Does the delegate (or delegates) have valid target?
    /// </summary>
    public static bool HasValidTarget(Delegate value)
    {
        // Static delegates have no target, so they always count as valid.
        if (IsStatic(value) == false)
        {
            if (value.Target is UnityEngine.Object unityObject)
            {
                // The Unity equality operator reports destroyed objects as null, even though the
                // reference is still set.
                return unityObject != null;
            }
        }
        return true;
    }

    public static bool IsStatic(this Delegate value)
    {
        return value.Method.IsStatic;
    }
}
