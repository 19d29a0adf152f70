/*
 * Describes a rotation goal: facing a target transform, copying a target's rotation, a world
 * rotation, or a rotation relative to the rotating object. A subclass supplies RotationQuaternion.
 * GetDestinationRotation passes results through ClampAxis when ignoreXZAxis is set,
 * GetWorldRotation returns them unclamped, and SetWorldRotation stores the value that makes
 * GetWorldRotation return a given world rotation. ErrorCheck returns a message for a missing
 * target or a target inside the source, or null.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix
{
    [Serializable]
    public abstract class RotateTarget
    {
        public bool ignoreXZAxis;
        public UnityEngine.Transform transformTarget;
        public RotateTargetType type;

        /// <summary>
        /// Its meaning depends on type. In the look and mimic modes it is multiplied on the left,
        /// so it is applied after the base rotation, about world axes. Otherwise it is a world
        /// rotation or a rotation in the source's local frame.
        /// </summary>
        public abstract Quaternion RotationQuaternion { get; set; }

        public Vector3 TransformPosition
        {
            get
            {
                if (transformTarget != null)
                {
                    return transformTarget.position;
                }
                return new Vector3();
            }
        }

        public Quaternion TransformRotation
        {
            get
            {
                if (transformTarget != null)
                {
                    return transformTarget.rotation;
                }
                return new Quaternion();
            }
        }

        public enum RotateTargetType
        {
            LookAtTransform, MimicTransform, WorldRotation, LocalRotation
        }

        public Quaternion GetDestinationRotation(Transform source)
        {
            switch (type)
            {
                case RotateTargetType.LookAtTransform:
                    // These modes dereference source. A target at the same position gives a zero
                    // direction, for which LookRotation has no defined result, so the source's
                    // current rotation is used instead.
                    Vector3 direction = (TransformPosition - source.position);
                    if (direction != Vector3Utility.zero)
                    {
                        return RotationQuaternion * ClampAxis(Quaternion.LookRotation(direction), source);
                    }
                    return RotationQuaternion * source.rotation;
                case RotateTargetType.MimicTransform:
                    return RotationQuaternion * ClampAxis(TransformRotation, source);
                case RotateTargetType.LocalRotation:
                    // Local mode puts source.rotation on the left, so the stored value acts about
                    // the source's own axes. For example, a source yaw of 90 and a stored yaw of
                    // 10 give a yaw of 100.
                    return ClampAxis((source.rotation * RotationQuaternion), source);
            }
            // WorldRotation and any unlisted type use the stored rotation as it is.
            return ClampAxis(RotationQuaternion, source);
        }

        /// <summary>
        /// Covers the same cases as GetDestinationRotation but without ClampAxis, which makes this
        /// the value that SetWorldRotation inverts.
        /// </summary>
        public Quaternion GetWorldRotation(Transform source)
        {
            switch (type)
            {
                case RotateTargetType.LookAtTransform:
                    Vector3 direction = (TransformPosition - source.position);
                    if (direction != Vector3Utility.zero)
                    {
                        return RotationQuaternion * Quaternion.LookRotation(direction);
                    }
                    return RotationQuaternion * source.rotation;
                case RotateTargetType.MimicTransform:
                    return RotationQuaternion * TransformRotation;
                case RotateTargetType.LocalRotation:
                    return source.rotation * RotationQuaternion;
            }
            return RotationQuaternion;
        }

        public void SetWorldRotation(Quaternion worldRotation, Transform source)
        {
            switch (type)
            {
                case RotateTargetType.LookAtTransform:
                    Vector3 direction = (TransformPosition - source.position);
                    // When there is no usable direction, the offset stays at identity and the
                    // stored value becomes worldRotation itself.
                    Quaternion transformOffset = QuaternionUtility.identity;
                    if (direction != Vector3Utility.zero)
                    {
                        // Storing W times the inverse of the look rotation means
                        // GetWorldRotation's product R * look gives back W.
                        transformOffset = Quaternion.Inverse(Quaternion.LookRotation(direction));
                    }
                    RotationQuaternion = worldRotation * transformOffset;
                    break;
                case RotateTargetType.MimicTransform:
                    RotationQuaternion = worldRotation * Quaternion.Inverse(TransformRotation);
                    break;
                case RotateTargetType.LocalRotation:
                    // inverse(source) * W undoes the left multiplication by source.rotation in
                    // GetWorldRotation.
                    RotationQuaternion = Quaternion.Inverse(source.rotation) * worldRotation;
                    break;
                default:
                    RotationQuaternion = worldRotation;
                    break;
            }
        }

        private Quaternion ClampAxis(Quaternion value, Transform sourceTransform)
        {
            return UpdateY(value, sourceTransform.rotation);
        }

        private Quaternion UpdateY(Quaternion value, Quaternion sourceRotation)
        {
            if (ignoreXZAxis)
            {
                Vector3 vA = value * Vector3Utility.forward;
                vA.x = 0;
                vA.z = 0;

                Vector3 vB = sourceRotation * Vector3Utility.forward;
                vB.y = 0;

                return Quaternion.LookRotation(vB) * Quaternion.LookRotation(vA);
            }
            return value;
        }

        /// <summary>
        /// Resets to local mode with identity, so the destination is the source's current rotation,
        /// passed through ClampAxis if ignoreXZAxis is set.
        /// </summary>
        public void Clear()
        {
            type = RotateTargetType.LocalRotation;
            transformTarget = null;
            RotationQuaternion = QuaternionUtility.identity;
        }

        /// <summary>
        /// Both transform-based modes need a target that is neither the source nor one of its
        /// descendants; IsChildOf is true for the transform itself. Returns null when nothing is
        /// wrong.
        /// </summary>
        public string ErrorCheck(Transform source)
        {
            switch (type)
            {
                case RotateTargetType.MimicTransform:
                case RotateTargetType.LookAtTransform:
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
