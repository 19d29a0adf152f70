/*
 * Lets a dictionary of lists take items under a key, creating and storing an empty list the first
 * time that key is used.
 */
using System.Collections.Generic;

public static class DictionaryUtility
{
    public static void AddToList<T, U>(this Dictionary<T, List<U>> dictionary, T key, IEnumerable<U> items)
    {
        foreach (var item in items)
        {
            dictionary.AddToList(key, item);
        }
    }

    public static void AddToList<T, U>(this Dictionary<T, List<U>> dictionary, T key, U item)
    {
        if (dictionary.TryGetValue(key, out var list) is false)
        {
            list = new List<U>();
            dictionary.Add(key, list);
        }

        list.Add(item);
    }
}
