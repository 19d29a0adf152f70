/*
 * Describes where an object should move: a point relative to a target transform, a world position,
 * or a position local to the moving object. A subclass supplies PositionVector. GetDestination and
 * GetWorldPositionVector turn the stored vector into world space, and SetWorldPositionVector
 * stores the vector that makes GetWorldPositionVector return a given point. ignoreY lets
 * GetDestination keep the mover's current height, and ErrorCheck appends setup problems to a
 * builder.
 */
using System;
using UnityEngine;
using ZaldeLix.Utility;
using System.Text;

namespace ZaldeLix
{
    [Serializable]
    public abstract class MoveTarget
    {
        /// <summary>
        /// When set, GetDestination replaces the y of the base position with the source transform's
        /// world y.
        /// </summary>
        public bool ignoreY;
        public UnityEngine.Transform transformTarget;
        public MoveTargetType type;

        /// <summary>
        /// Its meaning depends on type: an offset from transformTarget, a world position, or a
        /// point in the source's local space.
        /// </summary>
        public abstract Vector3 PositionVector { get; set; }

        public Vector3 TransformPosition
        {
            get
            {
                if (transformTarget != null)
                {
                    return transformTarget.position;
                }
                // A missing target gives the origin, so Transform mode then treats the offset as a
                // world position.
                return new Vector3();
            }
        }

        public enum MoveTargetType
        {
            Transform, WorldPosition, LocalPosition
        }

        public Vector3 GetDestination(Transform source)
        {
            switch (type)
            {
                case MoveTargetType.Transform:
                    // The y clamp is applied before the offset is added. Example: a target at
                    // (5,0,0), an offset of (0,2,0) and a source at y 1 with ignoreY give (5,1,0)
                    // + (0,2,0) = (5,3,0).
                    return UpdateY(TransformPosition, source) + PositionVector;
                case MoveTargetType.LocalPosition:
                    // Local mode dereferences source, so source must not be null here.
                    // WorldPosition and any unlisted type fall through to the stored vector.
                    return UpdateY(source.TransformPoint(PositionVector), source);
            }
            return UpdateY(PositionVector, source);
        }

        public Vector3 GetWorldPositionVector(Transform source)
        {
            switch (type)
            {
                case MoveTargetType.Transform:
                    return TransformPosition + PositionVector;
                case MoveTargetType.LocalPosition:
                    return source.TransformPoint(PositionVector);
            }
            return PositionVector;
        }

        public void SetWorldPositionVector(Vector3 worldDestination, Transform source)
        {
            switch (type)
            {
                case MoveTargetType.Transform:
                    // Storing the difference makes GetWorldPositionVector return worldDestination
                    // again, as long as the target has not moved.
                    PositionVector = worldDestination - TransformPosition;
                    return;
                case MoveTargetType.LocalPosition:
                    PositionVector = source.InverseTransformPoint(worldDestination);
                    return;
            }
            PositionVector = worldDestination;
        }

        private Vector3 UpdateY(Vector3 value, Transform sourceTransform)
        {
            // A null source leaves the value unchanged even when ignoreY is set.
            if (sourceTransform != null)
            {
                return UpdateY(value, sourceTransform.position.y);
            }
            return value;
        }

        private Vector3 UpdateY(Vector3 value, float sourceY)
        {
            if (ignoreY)
            {
                value.y = sourceY;
            }
            return value;
        }

        public void Clear()
        {
            // Resets to local mode with a zero offset, which makes the destination the source's
            // own position. ignoreY is left unchanged.
            type = MoveTargetType.LocalPosition;
            transformTarget = null;
            PositionVector = Vector3Utility.zero;
        }

        /// <summary>
        /// Only Transform mode is checked. IsChildOf is also true when the target is the source
        /// itself, so a target that is the mover or one of its descendants is reported.
        /// </summary>
        public StringBuilder ErrorCheck(StringBuilder builder, Transform source)
        {
            switch (type)
            {
                case MoveTargetType.Transform:
                    {
                        if (transformTarget == null)
                        {
                            builder = ErrorCheckUtility.AddToBuilderFormat(builder, "No transform target selected.");
                        }
                        else if (source != null && transformTarget.IsChildOf(source))
                        {
                            builder = ErrorCheckUtility.AddToBuilderFormat(builder, "{0} is equal to/child of {1} and can not be used as the target.", transformTarget.name, source.name);
                        }
                        break;
                    }
            }
            return builder;
        }
    }
}
