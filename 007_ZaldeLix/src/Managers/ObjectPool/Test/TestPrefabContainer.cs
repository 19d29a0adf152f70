/*
 * Test asset holding one reference of each kind the pool distinguishes: ScriptableObject,
 * GameObject, Material, IPoolable asset, component and PoolableObject.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool.Test
{
    [CreateAssetMenu(menuName = "ZaldeLix/Managers/Object Pool/Tests/TestPrefabContainer", fileName = "TestPrefabContainer")]
    public class TestPrefabContainer : ScriptableObject
    {
        public ScriptableObject ScriptableObject;
        public GameObject       GameObject;
        public Material         Material;
        public ScriptableObject IPoolable;
        public TestComponent    Component;
        public PoolableObject   PoolableObject;
    }
}
