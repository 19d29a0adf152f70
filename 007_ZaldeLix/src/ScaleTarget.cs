/*
 * Describes a scale goal as a multiple of a target transform's local scale, a world-space scale
 * vector, or a plain local scale. A subclass supplies ScaleVector. GetDestinationScale produces
 * the local scale to apply, SetLocalScaleVector maps a given local scale back into the stored
 * vector for the current type, and ErrorCheck reports a missing target or a target inside the
 * source.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix
{
    [Serializable]
    public abstract class ScaleTarget
    {
        public UnityEngine.Transform transformTarget;
        public ScaleTargetType type;

        public abstract Vector3 ScaleVector { get; set; }

        public Vector3 TransformLocalScale
        {
            get
            {
                if (transformTarget != null)
                {
                    return transformTarget.localScale;
                }
                // A missing target counts as unit scale, so Transform mode then yields ScaleVector
                // unchanged.
                return Vector3Utility.one;
            }
        }

        public enum ScaleTargetType
        {
            Transform, WorldScale, LocalScale
        }

        public Vector3 GetDestinationScale(Transform source)
        {
            switch (type)
            {
                case ScaleTargetType.Transform:
                    // This is a component-wise product. For example, a target local scale of
                    // (2,2,1) and a stored (0.5,1,3) give (1,2,3).
                    return Vector3.Scale(TransformLocalScale, ScaleVector);
                case ScaleTargetType.WorldScale:
                    // WorldScale dereferences source, so source must not be null for this mode.
                    return source.ParentInverseTransformVector(ScaleVector);
            }
            return ScaleVector;
        }

        public void SetLocalScaleVector(Vector3 localScale, Transform source)
        {
            switch (type)
            {
                case ScaleTargetType.Transform:
                    // In Transform mode the stored value is relative to the target's current local
                    // scale, so later changes to the target rescale the result.
                    ScaleVector = Vector3Utility.InverseScale(localScale, TransformLocalScale);
                    return;
                case ScaleTargetType.WorldScale:
                    ScaleVector = source.ParentTransformVector(localScale);
                    return;
            }
            ScaleVector = localScale;
        }

        public void Clear()
        {
            type = ScaleTargetType.LocalScale;
            transformTarget = null;
            // Resets to local mode with unit scale, so the destination scale becomes (1,1,1).
            ScaleVector = Vector3Utility.one;
        }

        public string ErrorCheck(Transform source)
        {
            switch (type)
            {
                case ScaleTargetType.Transform:
                    {
                        if (transformTarget == null)
                        {
                            return "No transform target selected.";
                        }
                        if (source != null && transformTarget.IsChildOf(source))
                        {
                            return string.Format("{0} is equal to/child of {1} and can not be used as the target.", transformTarget.name, source.name);
                        }
                        break;
                    }
            }
            return null;
        }
    }
}
