/*
 * Blends a transform between two poses captured at Awake and writes the blend for each new t. Both
 * poses are stored relative to the modified transform's parent, so writing them as local values
 * reproduces the captured poses under that parent.
 */
using UnityEngine;
using Vector3Utility = ZaldeLix.Utility.Vector3Utility;
using QuaternionUtility = ZaldeLix.Utility.QuaternionUtility;
using ZaldeLix.Identifiable;

public sealed class TransformInterpolatee : MonoBehaviour, ITInterpolatee
{
    [Tooltip("The transform to modify (position, rotate, scale). If left empty, the transform of the component is used.")]
    public ControlledTransform transformToModify;
    [Tooltip("Transform with the position, rotation and scale to be used as origin when moving forward and as target when moving backwards. This transform will not be modified unless it is also the ''Transform To Modify''.")]
    public Transform originTransform;
    [Tooltip("Transform with the position, rotation and scale to be used as target when moving forward and as origin when moving backwards. This transform will not be modified unless it is also the ''Transform To Modify''.")]
    public Transform targetTransform;
    #region Private
    TransformInformation from;
    TransformInformation to;
    float t;
    #endregion

    void Awake()
    {
        if (transformToModify == null)
        {
            transformToModify = GetComponent<ControlledTransform>();

            if (transformToModify == null)
                this.Error($"Missing transform to modify!");
        }

        // With no origin given, the pose the modified transform has at Awake becomes the t = 0
        // pose.
        if (originTransform == null)
            originTransform = transformToModify.CachedTransform;

        // Poses are read once here; moving the origin or target transforms later does not change
        // the blend.
        from = TransformInformation.CreateFromOtherSpace(originTransform, transformToModify.CachedTransform.parent);
        to = TransformInformation.CreateFromOtherSpace(targetTransform, transformToModify.CachedTransform.parent);
    }

    public float T
    {
        get { return t; }
        set
        {
            t = value;

            // Vector3.Lerp and Quaternion.Lerp clamp t to 0..1, so curve values outside that range
            // hold the end poses.
            var inter = TransformInformation.InterpolateTo(from, to, t);
            // With useSelf on, this component's own transform is written instead of
            // transformToModify; it is off by default, so the transform to modify is moved.
            inter.Set(useSelf ? transform : transformToModify.transform);
        }
    }

    public bool useSelf = false;

    /// <summary>
    /// Position, rotation and scale of one pose, held in the space it was captured in.
    /// </summary>
    struct TransformInformation
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;

        TransformInformation(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this = default(TransformInformation);
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;     
        }

        public static TransformInformation CreateFromOtherSpace(Transform transform, Transform targetSpace)
        {
            Vector3 position;
            Quaternion rotation;
            Vector3 scale;

            // Converts the world pose into targetSpace's local coordinates; with no parent, the
            // world values already are the local ones.
            if (targetSpace != null)
            {
                position = targetSpace.InverseTransformPoint(transform.position);
                rotation = Quaternion.Inverse(targetSpace.rotation) * transform.rotation;
                // Scale is the per-axis ratio of lossy scales. Example: lossy (2, 2, 2) under a
                // parent of (4, 1, 1) gives (0.5, 2, 2).
                scale = new Vector3(transform.lossyScale.x / targetSpace.lossyScale.x,
                    transform.lossyScale.y / targetSpace.lossyScale.y,
                    transform.lossyScale.z / targetSpace.lossyScale.z);
            }
            else 
            {
                position = transform.position;
                rotation = transform.rotation;
                scale = transform.lossyScale;
            }

            return new TransformInformation(position, rotation, scale);
        }

        public static TransformInformation CreateFromWorldSpace(Transform transform)
        {
            // A null transform yields the identity pose: zero position, identity rotation and unit
            // scale.
            if (transform == null)
                return new TransformInformation(Vector3Utility.zero, QuaternionUtility.identity, Vector3Utility.one);

            return new TransformInformation(transform.position, transform.rotation, transform.lossyScale);
        }

        public static TransformInformation CreateFromLocalSpace(Transform transform)
        {
            if (transform == null)
                return new TransformInformation(Vector3Utility.zero, QuaternionUtility.identity, Vector3Utility.one);

            return new TransformInformation(transform.localPosition, transform.localRotation, transform.localScale);
        }

        /// <summary>
        /// Writes local values, matching the parent-relative space that CreateFromOtherSpace
        /// produces.
        /// </summary>
        public void Set(Transform transform)
        {
            transform.localPosition = position;
            transform.localRotation = rotation;
            transform.localScale = scale;
        }

        public static TransformInformation InterpolateTo(TransformInformation from, TransformInformation to, float t)
        {
            // Rotation uses Quaternion.Lerp, which normalizes the result, rather than spherical
            // interpolation; position and scale blend linearly.
            return new TransformInformation
            {
                position = Vector3.Lerp(from.position, to.position, t),
                rotation = Quaternion.Lerp(from.rotation, to.rotation, t),
                scale = Vector3.Lerp(from.scale, to.scale, t)
            };
        }
    }
}
