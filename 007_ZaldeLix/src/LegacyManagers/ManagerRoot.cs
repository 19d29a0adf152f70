/*
 * Finds or creates the two parent GameObjects that managers are grouped under: a persistent one
 * kept across scene loads and one for the current scene. Each root is cached in a static field and
 * rebuilt when the cached Transform reads as null, as happens after its object is destroyed. Add
 * picks the root from the environment type: Global goes to the persistent root and anything else
 * to the scene root.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace ZaldeLix.LegacyManagers
{
    public static class ManagerRoot
    {
        private const string PERSISTENT_NAME = "Managers (Persistent)";

        private const string SCENE_NAME = "Managers (Scene)";

        private static Transform persistentManagersRoot;

        private static Transform sceneManagersRoot;

        public static Transform PersistentRoot
        {
            get
            {
                if(persistentManagersRoot == null)
                {
                    var persistentManagerObject = GetManagerRoot(PERSISTENT_NAME, ManagerEnvironmentType.Global);
                    // Applied to the found or created object, so the persistent root survives
                    // scene loads together with every manager under it.
                    Object.DontDestroyOnLoad(persistentManagerObject);
                    persistentManagersRoot = persistentManagerObject.transform;
                }

                return persistentManagersRoot;
            }
        }

        public static Transform SceneRoot
        {
            get
            {
                if(sceneManagersRoot == null)
                {
                    sceneManagersRoot = GetManagerRoot(SCENE_NAME, ManagerEnvironmentType.Scene).transform;
                }

                return sceneManagersRoot;
            }
        }

        public static void Add(Transform transform, ManagerEnvironmentType environmentType)
        {
            if(environmentType == ManagerEnvironmentType.Global)
            {
                Add(transform, PersistentRoot);
            }
            else
            {
                Add(transform, SceneRoot);
            }
        }

        private static void Add(Transform transform, Transform root)
        {
            // With worldPositionStays false, the child's local transform is kept as it was and is
            // read relative to the root.
            transform.SetParent(root, false);
        }

        private static GameObject GetManagerRoot(string name, ManagerEnvironmentType environmentType)
        {
            var managerRoot = GameObject.Find(name);
            // Because && binds tighter than ||, a found root is reused for the scene case only
            // when it belongs to the active scene, so a same-named root in another loaded scene is
            // ignored. A Global root is reused wherever it is found.
            if(managerRoot == null || environmentType != ManagerEnvironmentType.Global && managerRoot.IsPartOfActiveScene() == false)
            {
                managerRoot = new GameObject(name);
            }

            return managerRoot;
        }
    }
}
