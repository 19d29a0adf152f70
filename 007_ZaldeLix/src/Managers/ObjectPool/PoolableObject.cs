/*
 * Marks a pooled GameObject. OriginalObject picks the pool it joins if released without a
 * checkout, and OnRelease is an overridable reset hook.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool
{
    public class PoolableObject : MonoBehaviour, IPoolable
    {
        [SerializeField] private GameObject originalObject;

        public GameObject OriginalObject
        {
            get => originalObject;
            set => originalObject = value;
        }

        public Object Self => gameObject;

        public virtual void OnRelease()
        {
        }
    }
}
