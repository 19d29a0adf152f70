/*
 * Has empty Start and Update and implements no interpolation interface.
 */
using UnityEngine;

public sealed class LocalPositionInterpolatee : MonoBehaviour {
    void Start() {
    }

    void Update() {
    }
}
