using System.Collections.Generic;

/// <summary>
/// An implementation of a sorting list that keeps its items ordered.
/// </summary>
public sealed class OrderedList<T> : IList<T> where T : System.IComparable<T>
{
    private const int DEFAULT_SIZE = 2;

    private List<T> list;

    public OrderedList()
    {
        list = new List<T>(DEFAULT_SIZE);
    }

    public T First
    {
        get
        {
            return list[0];
        }
    }

    public void RemoveFirst()
    {
        list.RemoveAt(0);
    }

    /// <summary>
    /// Removes and returns the smallest item; an empty list throws out of range.
    /// </summary>
    public T Unqueue()
    {
        T firstItem = First;
        RemoveFirst();

        return firstItem;
    }

    #region IList impl
    public int IndexOf(T item)
    {
        return list.IndexOf(item);
    }

    public void Insert(int index, T item)
    {
        // Insert at a position and the set indexer are blocked because they could break the sort
        // order.
        throw new System.NotSupportedException("OrderedList does not support insertion.");
    }

    public void RemoveAt(int index)
    {
        list.RemoveAt(index);
    }

    public T this[int index]
    {
        get { return list[index]; }
        set { throw new System.NotSupportedException("OrderedList does not support setting (use Add)."); }
    }
    #endregion
    #region ICollection impl
    public System.Collections.IEnumerator GetEnumerator()
    {
        return list.GetEnumerator();
    }

    /// <summary>
    /// Adds the obj to the list at the position to preserve order.
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
        // An empty list just takes the item; the loop below expects at least one item.
        if (list.Count < 1)
            list.Add(item);
        else
        {
            //Go backwards and find the last object that is not larger than the new object
            for (int i = list.Count - 1; i >= 0; i--)
            {
                //The current item is not larger than the new item, so the new item goes after it
                if (list[i].CompareTo(item) <= 0)
                {
                    list.Insert(i + 1, item);
                    return;
                }
            }

            //The item is smaller than every item in the list
            list.Insert(0, item);
        }
    }

    public void Clear()
    {
        list.Clear();
    }

    public bool Contains(T item)
    {
        return list.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        list.CopyTo(array, arrayIndex);
    }

    public int Count
    {
        get { return list.Count; }
    }

    public bool IsReadOnly
    {
        get { return false; }
    }

    public bool Remove(T item)
    {
        return list.Remove(item);
    }
    #endregion
    #region IEnumerable impl
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return list.GetEnumerator();
    }

    public int Capacity
    {
        get { return list.Capacity; }
        set { list.Capacity = value; }
    }
    #endregion
}
