/*
 * Marks a circular area, centred on its transform with radius fallRadius, from which the
 * falling-teeth zones pick landing points. While it is selected in the editor, it draws that
 * circle as a magenta gizmo made of 30 segments.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class FallingTeethArea : MonoBehaviour
{
    [Tooltip("The radius of the area in which the teeth may fall.")]
    public float fallRadius;

    private Transform cachedTransform;

    public Transform CachedTransform
    {
        get
        {
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }
            return transform;
        }
    }

    private void OnDrawGizmosSelected()
    {
        DrawGizmos();
    }

    public void DrawGizmos()
    {
        Gizmos.color = Color.magenta;
        GizmosUtility.DrawCircle(CachedTransform.position, fallRadius, ZaldeLix.Utility.QuaternionUtility.identity, 30);
    }
}
