/*
 * Array of elements with a cursor that moves under a chosen mode. The cursor can be saved and
 * restored as a single byte through the state reader and writer. Get returns the element at the
 * cursor and then moves the cursor.
 */
using ZaldeLix.State;
using ZaldeLix.Utility.EnumeratorExtensions;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Utility {
  public class Sequence<T> : IState {
    private T[] elements;
    private bool hasState;

    public int Index { get; set; }

    /// <summary>
    /// Without saved state the cursor is re-randomized instead of read, so a stateless sequence
    /// consumes nothing from the stream.
    /// </summary>
    public void SetState(IReader reader) {
      Index = hasState ? reader.ReadByte() : UnityEngine.Random.Range(0, elements.Length);
    }

    public void GetState(IWriter writer) {
      if (hasState) {
        writer.WriteByte(Index);
      }
    }

    public Sequence(IEnumerable<T> elements) : this(elements, SequenceMode.Sequential) { }

    public Sequence(IEnumerable<T> elements, SequenceMode mode) :
      this(elements, GetStartIndex(mode, elements.Count(), 0)) {
      // Only StatelessRandom skips saving; the index-only constructor also leaves hasState false.
      hasState = mode != SequenceMode.StatelessRandom;
    }

    public static int GetStartIndex(SequenceMode mode, int count, int defaultIndex = 0) {
      switch (mode) {
        case SequenceMode.Random:
        case SequenceMode.UniqueRandom:
          return UnityEngine.Random.Range(0, count);

        case SequenceMode.Sequential:
          return defaultIndex;

        case SequenceMode.StatelessRandom:
          return UnityEngine.Random.Range(0, count);

        case SequenceMode.Stay:
          return defaultIndex;
      }

      return defaultIndex;
    }

    public Sequence(IEnumerable<T> elements, int index) {
      this.elements = elements.ToArray<T>();
      Index = index;
    }

    public Sequence(IEnumerable<T> elements, SequenceMode mode, int index) {
      this.elements = elements.ToArray<T>();
      Index = GetStartIndex(mode, this.elements.Length, index);
      hasState = mode != SequenceMode.StatelessRandom;
    }

    /// <summary>
    /// An out-of-range index logs an error and returns default without moving the cursor.
    /// </summary>
    public T Get(int index, SequenceMode advanceMode) {
      if (!IsInRange(index)) {
        Debug.LogErrorFormat("Index {0} is not in range.", index);

        return default(T);
      }

      Index = index;

      return Get(advanceMode);
    }

    /// <summary>
    /// An empty sequence returns default and leaves Index unchanged.
    /// </summary>
    public T Get(SequenceMode mode) {
      var currentIndex = Index;
      var nextIndex = GetNextIndex(mode, currentIndex, elements.Length);

      if (nextIndex >= 0) {
        Index = nextIndex;
        return elements[currentIndex];
      }

      return default(T);
    }

    public static int GetNextIndex(SequenceMode sequenceMode, int index, int length) {
      if (length < 1) {
        return -1;
      }

      switch (sequenceMode) {
        case SequenceMode.UniqueRandom:
          // Adding 1 to length-1 keeps the next pick different from the current one when length
          // exceeds 1; for length 4 and index 2 the result is 3, 0 or 1.
          return (index + UnityEngine.Random.Range(1, length)) % length;

        case SequenceMode.Random:
        case SequenceMode.StatelessRandom:
          return UnityEngine.Random.Range(0, length);

        case SequenceMode.Stay:
          return index;

        case SequenceMode.Sequential:
          // Stops at the last element instead of wrapping: with length 3, index 2 stays at 2.
          return Mathf.Clamp(index + 1, 0, length - 1);

        default:
          return (index + 1) % length;
      }
    }

    public bool IsInRange(int index) => elements.IsInRange(index);

    public int Count => elements.Length;

    public T this[int key] => elements[key];

    public int IndexOf(T element) => elements.IndexOf(element);
  }
}
