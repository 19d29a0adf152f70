/*
 * Searches Unity scenes for game objects by name or tag, and for components, either among root
 * objects only or through the whole hierarchy. Every Scene overload fills one shared static root
 * buffer, and the deep searches walk children breadth-first through one shared static queue. Each
 * method empties whatever it used before returning, so calls must not overlap. The current-scene
 * overloads pass the active scene to the Scene overloads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix
{
    using SceneManager = UnityEngine.SceneManagement.SceneManager;
    public static class GameObjectUtility
    {
        /// <summary>
        /// Selects whether the private search helpers compare GameObject.name or use CompareTag.
        /// </summary>
        private enum SearchType
        {
            Name,
            Tag
        }

        /// <summary>
        /// Shared scratch list for root objects, reused so that no list is allocated per call. It
        /// is emptied at the end of every method that fills it.
        /// </summary>
        private static readonly List<GameObject> GAMEOBJECT_BUFFER = new List<GameObject>();
        /// <summary>
        /// Shared work queue for the breadth-first walks. It is emptied after each walk, including
        /// walks that stop early on a match.
        /// </summary>
        private static readonly Queue<Transform> QUEUE = new Queue<Transform>();

        public static GameObject FindInCurrentSceneRoot(string name)
        {
            return FindInSceneRoot(SceneManager.GetActiveScene(), name);
        }
        public static GameObject FindWithTagInCurrentSceneRoot(string tag)
        {
            return FindWithTagInSceneRoot(SceneManager.GetActiveScene(), tag);
        }
        public static List<GameObject> FindAllWithTagInCurrentSceneRoot(string tag)
        {
            return FindAllWithTagInSceneRoot(SceneManager.GetActiveScene(), tag);
        }
        public static GameObject FindInCurrentScene(string name)
        {
            return FindInScene(SceneManager.GetActiveScene(), name);
        }
        public static GameObject FindWithTagInCurrentScene(string tag)
        {
            return FindWithTagInScene(SceneManager.GetActiveScene(), tag);
        }

        public static List<GameObject> FindAllWithTagInCurrentScene(string tag)
        {
            return FindAllWithTagInScene(SceneManager.GetActiveScene(), tag);
        }

        public static GameObject FindInSceneRoot(Scene scene, string name)
        {
            return FindInSceneRoot(scene, name, SearchType.Name);
        }

        public static GameObject FindWithTagInSceneRoot(Scene scene, string tag)
        {
            return FindInSceneRoot(scene, tag, SearchType.Tag);
        }


        public static GameObject FindInScene(Scene scene, string name)
        {
            return FindInScene(scene, name, SearchType.Name);
        }

        public static GameObject FindWithTagInScene(Scene scene, string tag)
        {
            return FindInScene(scene, tag, SearchType.Tag);
        }

        public static List<GameObject> FindAllWithTagInSceneRoot(Scene scene, string tag)
        {
            List<GameObject> gameObjectsOut = new List<GameObject>();
            // Raising capacity to the root count first lets GetRootGameObjects fill the list
            // without regrowing. Setting Capacity below the current Count would throw, which is
            // why the buffer is always left empty.
            GAMEOBJECT_BUFFER.Capacity = scene.rootCount;
            scene.GetRootGameObjects(GAMEOBJECT_BUFFER);

            for (int index = 0; index < GAMEOBJECT_BUFFER.Count; ++index)
            {
                // Only root objects are tested here; their children are never visited.
                if (GAMEOBJECT_BUFFER[index].CompareTag(tag))
                {
                    gameObjectsOut.Add(GAMEOBJECT_BUFFER[index]);
                }
            }
            GAMEOBJECT_BUFFER.Clear();
            return gameObjectsOut;
        }

        public static List<GameObject> FindAllWithTagInScene(Scene scene, string tag)
        {
            List<GameObject> gameObjectsOut = new List<GameObject>();
            GAMEOBJECT_BUFFER.Capacity = scene.rootCount;
            scene.GetRootGameObjects(GAMEOBJECT_BUFFER);

            for (int index = 0; index < GAMEOBJECT_BUFFER.Count; ++index)
            {
                // Seeding the queue with every root makes the walk below visit the hierarchy level
                // by level: all roots, then all of their children, and so on.
                QUEUE.Enqueue(GAMEOBJECT_BUFFER[index].transform);
            }

            while (QUEUE.Count > 0)
            {
                Transform t = QUEUE.Dequeue();
                // Inactive objects can match too, because the walk follows Transform children
                // regardless of active state.
                if (t.CompareTag(tag))
                {
                    gameObjectsOut.Add(t.gameObject);
                }
                for (int index = 0; index < t.childCount; index++)
                {
                    QUEUE.Enqueue(t.GetChild(index));
                }
            }
            QUEUE.Clear();
            GAMEOBJECT_BUFFER.Clear();
            return gameObjectsOut;
        }

        public static T[] FindComponentsInScene<T>(Scene scene) where T : Component
        {
            List<T> foundComponents = new List<T>();
            FindComponentsInScene(scene, foundComponents);
            return foundComponents.ToArray();
        }

        public static void FindComponentsInScene<T>(Scene scene, List<T> results) where T : Component
        {
            // This list is reused for each root. GetComponentsInChildren replaces its contents, so
            // each AddRange copies only that root's components.
            List<T> childComponents = new List<T>();

            GAMEOBJECT_BUFFER.Capacity = scene.rootCount;
            scene.GetRootGameObjects(GAMEOBJECT_BUFFER);

            for (int index = 0; index < GAMEOBJECT_BUFFER.Count; index++)
            {
                // Passing true includes components on inactive objects in the results.
                GAMEOBJECT_BUFFER[index].GetComponentsInChildren(true, childComponents);
                if (childComponents.Count > 0)
                {
                    results.AddRange(childComponents);
                }
            }
            GAMEOBJECT_BUFFER.Clear();
        }

        /// <summary>
        /// Returns the first root in scene order that matches, or null when none matches or the
        /// scene has no roots.
        /// </summary>
        private static GameObject FindInSceneRoot(Scene scene, string toFind, SearchType searchType)
        {
            GameObject found = null;
            GAMEOBJECT_BUFFER.Capacity = scene.rootCount;
            scene.GetRootGameObjects(GAMEOBJECT_BUFFER);
            for (int index = 0; index < GAMEOBJECT_BUFFER.Count; ++index)
            {
                GameObject rootObject = GAMEOBJECT_BUFFER[index];
                // Name matching is exact, case-sensitive string equality.
                if (((searchType == SearchType.Name) && (rootObject.name == toFind))
                    || ((searchType == SearchType.Tag) && (rootObject.CompareTag(toFind))))
                {
                    found = rootObject;
                    break;
                }
            }

            GAMEOBJECT_BUFFER.Clear();
            return found;
        }

        /// <summary>
        /// The walk is breadth-first, so the match nearest a root wins: a matching root is returned
        /// before any matching child, and at equal depth the transform queued first wins.
        /// </summary>
        private static GameObject FindInScene(Scene scene, string toFind, SearchType searchType)
        {
            GameObject found = null;
            GAMEOBJECT_BUFFER.Capacity = scene.rootCount;
            scene.GetRootGameObjects(GAMEOBJECT_BUFFER);
            for (int index = 0; index < GAMEOBJECT_BUFFER.Count; ++index)
            {
                QUEUE.Enqueue(GAMEOBJECT_BUFFER[index].transform);
            }

            while (QUEUE.Count > 0)
            {
                Transform t = QUEUE.Dequeue();
                if (((searchType == SearchType.Name) && (t.name == toFind))
                    || ((searchType == SearchType.Tag) && (t.CompareTag(toFind))))
                {
                    found = t.gameObject;
                    // Breaking out leaves unvisited transforms in the queue. The Clear below
                    // discards them so that the next search starts empty.
                    break;
                }

                for (int index = 0; index < t.childCount; index++)
                {
                    QUEUE.Enqueue(t.GetChild(index));
                }
            }
            QUEUE.Clear();
            GAMEOBJECT_BUFFER.Clear();
            return found;
        }
    }
}
