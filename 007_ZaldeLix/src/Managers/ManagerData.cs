/*
 * Base asset type whose subclasses implement their own parameterless Initialize.
 */
using UnityEngine;

namespace ZaldeLix.Managers
{
    public abstract class ManagerData : ScriptableObject
    {
        public abstract void Initialize();

        protected new void OnEnable()
        {
        }
    }
}
