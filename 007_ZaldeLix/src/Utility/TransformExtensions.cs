/*
 * Transform helpers that convert points and rotations between local and world space, or between a
 * transform's own space and its parent's space, and that build a hierarchy path string. A null
 * transform, or one with no parent for the parent helpers, makes the vector helpers return their
 * input unchanged.
 */
using System.IO;
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class TransformExtensions
    {
        #region Global <> Local Operations

        public static Vector3 LocalToWorld(this Transform transform, Vector3 position)
        {
            if (transform != null)
            {
                // A w of 1 makes the matrix apply translation as well as rotation and scale;
                // converting the Vector4 result to Vector3 drops w.
                return transform.localToWorldMatrix * new Vector4(position.x, position.y, position.z, 1f);
            }
            else
            {
                return position;
            }
        }

        public static Vector3 WorldToLocal(this Transform transform, Vector3 position)
        {
            if (transform != null)
            {
                return transform.worldToLocalMatrix * new Vector4(position.x, position.y, position.z, 1f);
            }
            else
            {
                return position;
            }
        }

        /// <summary>
        /// Unlike the vector overloads, the rotation overloads do not check for null and need a
        /// valid transform.
        /// </summary>
        public static Quaternion LocalToWorld(this Transform transform, Quaternion rotation)
        {
            return transform.rotation * rotation;
        }

        public static Quaternion WorldToLocal(this Transform transform, Quaternion rotation)
        {
            return Quaternion.Inverse(transform.rotation) * rotation;
        }

        #endregion

        #region Local <> Local Operations

        #region Direction

        /// <summary>
        /// The Parent* helpers express a value in the parent's space, or convert it out of that
        /// space. Direction ignores scale, Vector applies scale, and Point also applies position.
        /// </summary>
        public static Vector3 ParentInverseTransformDirection(this Transform transform, Vector3 direction)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.InverseTransformDirection(direction);
            }
            else
            {
                return direction;
            }
        }

        public static Vector3 ParentInverseTransformPoint(this Transform transform, Vector3 point)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.InverseTransformPoint(point);
            }
            else
            {
                return point;
            }
        }

        public static Vector3 ParentInverseTransformVector(this Transform transform, Vector3 vector)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.InverseTransformVector(vector);
            }
            else
            {
                return vector;
            }
        }

        public static Vector3 ParentTransformDirection(this Transform transform, Vector3 direction)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.TransformDirection(direction);
            }
            else
            {
                return direction;
            }
        }

        public static Vector3 ParentTransformPoint(this Transform transform, Vector3 point)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.TransformPoint(point);
            }
            else
            {
                return point;
            }
        }

        public static Vector3 ParentTransformVector(this Transform transform, Vector3 vector)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.TransformVector(vector);
            }
            else
            {
                return vector;
            }
        }

        /// <summary>
        /// A transform with no parent uses QuaternionUtility.identity as its parent rotation.
        /// </summary>
        public static Quaternion ParentTransformRotation(this Transform transform, Quaternion rotation)
        {
            return transform.ParentRotation() * rotation;
        }

        public static Quaternion InverseParentTransformRotation(this Transform transform, Quaternion rotation)
        {
            return Quaternion.Inverse(transform.ParentRotation()) * rotation;
        }

        /// <summary>
        /// Falls back to QuaternionUtility.identity for a null transform or a root transform.
        /// </summary>
        public static Quaternion ParentRotation(this Transform transform)
        {
            if (transform != null && transform.parent != null)
            {
                return transform.parent.rotation;
            }
            else
            {
                return QuaternionUtility.identity;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Walks up to the root, prefixing each parent's name, so Root &gt; Arm &gt; Hand gives
        /// Root/Arm/Hand with the platform's path separator; a null transform gives "Null".
        /// </summary>
        public static string GetPath(this Transform transform)
        {
            if (transform == null)
            {
                return "Null";
            }

            string path = transform.name;

            while (transform.parent != null)
            {
                transform = transform.parent;
                path = Path.Combine(transform.name, path);
            }

            return path;
        }
    }
}
