/*
 * Describes one node of a Bézier path through its transform: the position is the transform's world
 * position, and both tangent handles derive from the single local offset localControlPoint.
 * ControlPoint1 sits at that offset and ControlPoint2 at its negation. The two handles therefore
 * always lie on one line through the node at equal local distance, which keeps the curve smooth
 * across it.
 */
using ZaldeLix.Utility;
using UnityEngine;
using Gizmos = UnityEngine.Gizmos;
using FormerlySerializedAsAttribute = UnityEngine.Serialization.FormerlySerializedAsAttribute;

public sealed class BezierPoint : MonoBehaviour
{
    [FormerlySerializedAs("controlPoint1")]
    public Vector3 localControlPoint = -Vector3Utility.forward * 2f;
    
    private Transform cachedTransform;
    
    public Vector3 ControlPoint1
    {
        get
        {
            return this.CachedTransform.TransformPoint(this.localControlPoint);
        }
        set
        {
            // Setting either handle rewrites the shared offset, so the opposite handle moves to
            // mirror it.
            this.localControlPoint = this.CachedTransform.InverseTransformPoint(value);
        }
    }
    
    public Vector3 ControlPoint2
    {
        get
        {
            return this.CachedTransform.TransformPoint(-this.localControlPoint);
        }
        set
        {
            this.localControlPoint = -this.CachedTransform.InverseTransformPoint(value);
        }
    }

    public Vector3 Position
    {
        get
        {
            return this.CachedTransform.position;
        }
    }
    
    public Vector3 LocalControlPoint1
    {
        get
        {
            return this.localControlPoint;
        }
        set
        {
            this.localControlPoint = value;
        }
    }
    
    public Vector3 LocalControlPoint2
    {
        get
        {
            return -this.localControlPoint;
        }
        set
        {
            this.localControlPoint = -value;
        }
    }

    public Vector3 LocalPosition
    {
        get
        {
            return this.CachedTransform.localPosition;
        }
    }

    /// <summary>
    /// Filled on first access, so the handle properties work before Awake or without it.
    /// </summary>
    public Transform CachedTransform
    {
        get
        {
            if (this.cachedTransform == null)
            {
                this.cachedTransform = transform;
            }
            return this.cachedTransform;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.white * 5f;
        Gizmos.DrawSphere(this.CachedTransform.position, 0.1f);
    }
}
