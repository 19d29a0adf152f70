/*
 * Exposes this object's direct children, in hierarchy order, as a walk path. Path rebuilds its
 * buffer lazily when needed and otherwise returns the same array, so callers share it. In the
 * editor it draws the path as white spheres joined by yellow lines.
 */
using UnityEngine;

public sealed class AutoWalkPath : MonoBehaviour {
    private Transform[] pathBuffer = new Transform[0];
    private Transform cachedTransform;

    private Transform CachedTransform {
        get {
            if (cachedTransform == null) cachedTransform = GetComponent<Transform>();
            return cachedTransform;
        }
    }

    public Transform[] Path {
        get {
            if (IsPathDirty()) UpdatePathBuffer();
            return pathBuffer;
        }
    }

    /// <summary>
    /// The buffer is stale when the child count changed, or when any cached entry was destroyed or
    /// now has a different parent.
    /// </summary>
    private bool IsPathDirty() {
        if (pathBuffer == null || pathBuffer.Length != CachedTransform.childCount) return true;

        for (int i = 0; i < pathBuffer.Length; i++) {
            if (pathBuffer[i] == null || pathBuffer[i].parent != CachedTransform) return true;
        }

        return false;
    }

    private void UpdatePathBuffer() {
        // The array is reused and only resized when the child count changes, so an unchanged path
        // costs no allocation.
        if (pathBuffer == null) pathBuffer = new Transform[CachedTransform.childCount];
        if (pathBuffer.Length != cachedTransform.childCount) System.Array.Resize(ref pathBuffer, CachedTransform.childCount);

        for (int i = 0; i < CachedTransform.childCount; i++) {
            pathBuffer[i] = CachedTransform.GetChild(i);
        }
    }

    private void OnDrawGizmos() {
        Color color = Color.yellow;
        Color transformColor = Color.white;
        Transform[] path = Path;

        if (path.Length > 0) {
            Gizmos.color = transformColor;
            Gizmos.DrawSphere(path[0].position, 0.1f);
        }

        // Starts at 1 so each line joins a point to the one before it; the first sphere is drawn
        // above the loop.
        for (int i = 1; i < path.Length; i++) {
            Gizmos.color = transformColor;
            Gizmos.DrawSphere(path[i].position, 0.1f);
            Gizmos.color = color;
            Gizmos.DrawLine(path[i - 1].position, path[i].position);
        }
    }
}
