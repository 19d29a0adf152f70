/*
 * Pairs an AudioClip with a float priority. It compares equal to an AudioClip by reference to its
 * clip, and orders against other instances by priority. PriorityOverruled notifies the registered
 * callback with this instance.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;

[Serializable]
public sealed class PrioritizedAudioClip : IEquatable<AudioClip> {
    public AudioClip clip;
    public float priority;

    public Action<PrioritizedAudioClip> priorityChangedCallback;

    public PrioritizedAudioClip(AudioClip clip, float priority) {
        this.clip = clip;
        this.priority = priority;
    }

    public bool Equals(AudioClip other) {
        return this.clip == other;
    }

    /// <summary>
    /// Only AudioClip on the left is supported; both operators compare against the wrapped clip.
    /// </summary>
    public static bool operator ==(AudioClip left, PrioritizedAudioClip right) {
        // Dereferences right, so a null PrioritizedAudioClip on the right-hand side throws.
        return left == right.clip;
    }

    public static bool operator !=(AudioClip left, PrioritizedAudioClip right) {
        return left != right.clip;
    }

    public static bool operator <(PrioritizedAudioClip left, PrioritizedAudioClip right) {
        return left.priority < right.priority;
    }

    public static bool operator >(PrioritizedAudioClip left, PrioritizedAudioClip right) {
        return left.priority > right.priority;
    }

    public override bool Equals(System.Object obj) {
        if (obj == null) {
            return false;
        }

        // An AudioClip argument is compared by clip; any other object falls back to reference
        // equality.
        AudioClip clip = obj as AudioClip;
        if (clip != null) {
            return this.clip == clip;
        }
        return base.Equals(obj);
    }

    public override int GetHashCode() {
        return base.GetHashCode();
    }

    internal void PriorityOverruled() {
        if (priorityChangedCallback != null) {
            priorityChangedCallback(this);
        }
    }
}
