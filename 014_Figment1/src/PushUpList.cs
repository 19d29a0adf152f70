using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List that keeps track of index positions and where free spaces are
/// when <see cref="RemoveAt"/> is called.
/// </summary>
public sealed class PushUpList<T> where T : struct
{
    /// <summary>
    /// Removed entries stay as null slots so other indices never shift.
    /// </summary>
    public List<T?> list;
    /// <summary>
    /// Counts only non-null entries, unlike BackingCount.
    /// </summary>
    private int count;

    /// <summary>
    /// Creates a new <see cref="PushUpList{T}"/> that keeps track of index positions and where free spaces are
    /// when <see cref="RemoveAt"/> is called.
    /// </summary>
    public PushUpList()
    {
        list = new List<T?>();
        count = 0;
    }

    public int IndexOf(T item)
    {
        return list.IndexOf(item);
    }

    /// <summary>
    /// Removes an item at the specified index and leaves a free space at the index position.
    /// </summary>
    /// <param name="index"></param>
    public void RemoveAt(int index)
    {
        // Out-of-range indices and already empty slots are ignored, so count is never decremented
        // twice.
        if(index >= 0 && index < list.Count)
        {
            if (list[index] != null)
            {
                // This space must be freed up.
                list[index] = null;
                count--;
            }
        }
    }

    public T? this[int index]
    {
        get
        {
            // Reading outside the range returns null instead of throwing; setting does not do the
            // same and bypasses count.
            if(index >= 0 && index < list.Count)
            {
                return list[index];
            }
            else
            {
                return null;
            }
        }
        set
        {
            list[index] = value;
        }
    }

    /// <summary>
    /// Adds an element.
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
        // New items always go in at index 0, pushing occupied slots down until the first gap is
        // filled.
        Add(item, 0);
        count++;
    }

    private void Add(T? item, int index)
    {
        if (index < 0)
            return;

        if (index >= list.Count)
        {
            list.Add(item);
            return;
        }

        // Shifts each occupied slot down one place recursively, so inserting costs up to one call
        // per filled entry.
        if (list[index] != null)
        {
            Add(list[index], index + 1);
        }
        
        list[index] = item;
    }

    /// <summary>
    /// Clears all contents.
    /// </summary>
    public void Clear()
    {
        list.Clear();
        count = 0;
    }

    public bool Contains(T item)
    {
        return list.AOTContains<T?>(item);
    }

    public bool Contains(ref T item)
    {
        return list.AOTContains<T?>(item);
    }

    public int Count
    {
        get
        {
            return count;
        }
    }

    /// <summary>
    /// Count of spaces in this list, including nulls.
    /// </summary>
    public int BackingCount
    {
        get
        {
            return list.Count;
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Clears only the first match, leaving any later duplicates.
    /// </summary>
    public bool Remove(T item)
    {
        int i = list.IndexOf(item);
        if (i >= 0)
        {
            list[i] = null;
            count--;
            return true;
        }
        else
        {
            return false;
        }
    }
}
