/// <summary>
/// A buffer that cycles over its allocated capacity
/// </summary>
/// <typeparam name="T"></typeparam>
public class CircularBuffer<T>
{
    private T[] data;
    private int size;
    private int currentIndex;

    /// <summary>
    /// Gets the maximal length of this buffer
    /// </summary>
    public int Length { get; private set; }

    /// <summary>
    /// Create new buffer with variable capacity
    /// </summary>
    /// <param name="size"></param>
    public CircularBuffer(int size)
    {
        this.data = new T[size];
        this.size = size;
        // Starting one slot before index 0 means the first Push lands in the last slot, so index 0
        // always addresses the newest item.
        this.currentIndex = size - 1;
    }

    /// <summary>
    /// Access the element at given index
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T this[int index] => data[(currentIndex + index) % size];

    /// <summary>
    /// Add an element to this buffer
    /// </summary>
    /// <param name="item"></param>
    public void Push(T item)
    {
        // Writing backwards keeps the newest item at currentIndex. When the buffer is full, the
        // oldest item is overwritten.
        var newIndex = currentIndex - 1;
        if (newIndex < 0)
        {
            newIndex = size - 1;
        }
        data[newIndex] = item;
        currentIndex = newIndex;
        // Maximal length of this buffer equals its capacity
        if (Length < size)
        {
            // Length stops growing at size, so after wrapping it stays equal to the capacity.
            Length++;
        }
    }

    /// <summary>
    /// Clears this buffer
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < size; i++)
        {
            data[i] = default;
        }
        // This restores the constructor state, so the next Push again writes to the last slot.
        currentIndex = size - 1;
        Length = 0;
    }
}
