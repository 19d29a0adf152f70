/*
 * Peek that returns null instead of throwing when the stack is null or empty.
 */
using System.Collections.Generic;

public static class StackExtensions
{
    public static T SafePeek<T>(this Stack<T> instance)
        where T : class
    {
        if (instance == null || instance.Count == 0)
        {
            return null;
        }

        return instance.Peek();
    }
}
