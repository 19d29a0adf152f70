/*
 * Preloader asset whose prefab and count entries are set in the inspector and handed unchanged to
 * ObjectPoolManager at initialization.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool
{
    [CreateAssetMenu(menuName = "ZaldeLix/Managers/Object Pool/PrefabPreloader", fileName = "New PrefabPreloader")]
    public class PrefabObjectPoolPreloader : ObjectPoolPreloader
    {
        [SerializeField] private List<PreloaderContainer> objectsToPreload;

        public override List<PreloaderContainer> GetObjectsToPreload()
        {
            return objectsToPreload;
        }
    }
}
