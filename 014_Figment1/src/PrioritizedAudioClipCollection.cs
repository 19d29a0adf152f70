/*
 * Serializable array wrapper. Enumeration skips null entries, but the indexer and Length expose
 * the raw array. So a foreach can yield fewer items than Length, and the indexer can return null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public sealed class PrioritizedAudioClipCollection : IEnumerable<PrioritizedAudioClip> {
    public PrioritizedAudioClip[] collection = new PrioritizedAudioClip[0];

    public IEnumerator<PrioritizedAudioClip> GetEnumerator() {
        for (int i = 0; i < collection.Length; i++) {
            if (collection[i] != null) {
                yield return collection[i];
            }
        }
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return GetEnumerator();
    }

    public PrioritizedAudioClip this[Int32 index] {
        get {
            return collection[index];
        }
    }

    public int Length {
        get {
            return collection.Length;
        }
    }
}
