/*
 * Empty ScriptableObject type used to test pooling of plain non-GameObject assets.
 */
using UnityEngine;

namespace ZaldeLix.Managers.ObjectPool.Test
{
    [CreateAssetMenu(menuName = "ZaldeLix/Managers/Object Pool/Tests/TestScriptableObject", fileName = "TestScriptableObject")]
    public class TestScriptableObject : ScriptableObject
    {
    
    }
}
