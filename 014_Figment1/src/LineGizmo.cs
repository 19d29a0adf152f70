/*
 * Draws an editor line in color from this object to target, only when target is set.
 */
using UnityEngine;

public sealed class LineGizmo : MonoBehaviour {
    public Color color;
    public Transform target;

    private void OnDrawGizmos() {
        if (target != null) {
            Gizmos.color = color;
            Gizmos.DrawLine(transform.position, target.position);
        }
    }
}
