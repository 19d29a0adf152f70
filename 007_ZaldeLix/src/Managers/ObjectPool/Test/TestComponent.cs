/*
 * Empty MonoBehaviour used as a component type in pooling tests.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool.Test
{
    public class TestComponent : MonoBehaviour
    {
    
    }
}
