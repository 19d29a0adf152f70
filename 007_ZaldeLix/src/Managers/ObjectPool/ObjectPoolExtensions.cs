/*
 * Extension methods that let a prefab, component or pooled object call Fetch or Release on itself,
 * each forwarding straight to the static ObjectPoolManager API. The overloads with fewer arguments
 * fill in the original's own local position and rotation. Those without a useWorldSpace flag use
 * local space, so a fetched copy lands where the prefab sits relative to its new parent.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool
{
    public static class ObjectPoolExtensions
    {
        public static T Fetch<T>(this T original) where T : Object
        {
            return ObjectPoolManager.Fetch<T>(original);
        }
        
        /// <summary>
        /// Fetches through the object exposed as Self and casts the result back to IPoolable; the
        /// explicit cast throws InvalidCastException when the fetched copy does not implement
        /// IPoolable.
        /// </summary>
        public static IPoolable Fetch(this IPoolable original)
        {
            return (IPoolable) original.Self.Fetch<UnityEngine.Object>();
        }

        public static GameObject Fetch(this GameObject original, Vector3 position, Quaternion rotation, bool useWorldSpace, Transform parent = null)
        {
            return ObjectPoolManager.Fetch(original, position, rotation, useWorldSpace, parent);
        }
        
        public static GameObject Fetch(this GameObject original, Vector3 position, bool useWorldSpace, Transform parent = null)
        {
            return ObjectPoolManager.Fetch(original, position, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static GameObject Fetch(this GameObject original, Transform parent, bool useWorldSpace)
        {
            return ObjectPoolManager.Fetch(original, original.transform.localPosition, original.transform.localRotation, useWorldSpace, parent);
        }
        
        /// <summary>
        /// Spawns a copy at the prefab's own local offset under parent, or at the scene root when
        /// parent is null.
        /// </summary>
        public static GameObject Fetch(this GameObject original, Transform parent = null)
        {
            return ObjectPoolManager.Fetch(original, original.transform.localPosition, original.transform.localRotation, false, parent);
        }
        
        public static T Fetch<T>(this T original,Vector3 position, Quaternion rotation, bool useWorldSpace, Transform parent = null) where T : Component
        {
            return ObjectPoolManager.Fetch<T>(original, position, rotation, useWorldSpace, parent);
        }
        
        public static T Fetch<T>(this T original, Vector3 position, bool useWorldSpace, Transform parent = null) where T : Component
        {
            return ObjectPoolManager.Fetch<T>(original, position, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static T Fetch<T>(this T original, Transform parent, bool useWorldSpace) where T : Component
        {
            return ObjectPoolManager.Fetch<T>(original, original.transform.localPosition, original.transform.localRotation, useWorldSpace, parent);
        }
        
        public static T Fetch<T>(this T original, Transform parent = null) where T : Component
        {
            return ObjectPoolManager.Fetch<T>(original, original.transform.localPosition, original.transform.localRotation, false, parent);
        }

        /// <summary>
        /// Only queues the release: the object returns to its pool during the manager's next
        /// late-update pass, or is destroyed at once if it was never pooled.
        /// </summary>
        public static bool Release(this UnityEngine.Object instance)
        {
            return ObjectPoolManager.Release(instance);
        }
    }
}
