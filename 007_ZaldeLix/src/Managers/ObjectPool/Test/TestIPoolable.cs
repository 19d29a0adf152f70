/*
 * Test ScriptableObject implementing IPoolable; Self is the asset itself, and OnRelease sets
 * IsReset so tests can confirm the release callback ran.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool.Test
{
    [CreateAssetMenu(menuName = "ZaldeLix/Managers/Object Pool/Tests/TestIPoolable", fileName = "TestIPoolable")]
    public class TestIPoolable : ScriptableObject, IPoolable
    {
        public bool IsReset;
        public bool IsInitialized;

        public Object Self => this;
        
        public void OnRelease()
        {
            IsReset = true;
        }
    }
}
