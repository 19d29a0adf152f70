/*
 * Base asset supplying the prefab and count pairs that ObjectPoolManager instantiates and parks as
 * free copies when it initializes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool
{
    public abstract class ObjectPoolPreloader : ScriptableObject
    {
        public abstract List<PreloaderContainer> GetObjectsToPreload();

        [System.Serializable]
        public class PreloaderContainer
        {
            public Object prefab;
            public int numberToPreload;
        }
    }
}
