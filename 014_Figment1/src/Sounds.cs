/*
 * Serializable data holder with no behavior, so instances can be edited in the inspector.
 */
using UnityEngine;

[System.Serializable]
public sealed class Sounds {
    public AudioClip audio;
    public float duration = 1f;
    public int blendIndex;
    public float delay;
    public ParticleSystem particleSystem;
}
