/*
 * Test PoolableObject whose OnRelease sets IsReset, letting tests detect that the callback ran.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool.Test
{
    public class TestPoolableObject : PoolableObject
    {
        public bool IsReset = true;

        public override void OnRelease()
        {
            IsReset = true;
        }
    }
}
