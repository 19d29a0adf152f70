/*
 * Supplies parent transforms for manager components. The persistent root is found by name or
 * created, marked DontDestroyOnLoad, and cached. The scene root is looked up among the active
 * scene's root objects and re-resolved whenever the cached one is destroyed or belongs to a scene
 * other than the active one.
 */
using System;
using System.Runtime.CompilerServices;
using ZaldeLix;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ManagerRoot
{
    private const string PERSISTENT_NAME = "Managers (Persistent)";
    private const string SCENE_NAME = "Managers (Scene)";
    
    private static GameObject persistentManagersRoot;
    private static GameObject sceneManagersRoot;
    
    public static Transform PersistentRoot
    {
        get
        {
            if (persistentManagersRoot == null)
            {
                GameObject managerRoot = GetPersistentManagerRoot(name: PERSISTENT_NAME);
                UnityEngine.Object.DontDestroyOnLoad(managerRoot);
                persistentManagersRoot = managerRoot;
            }
            return persistentManagersRoot.transform;
        }
    }

    public static Transform SceneRoot
    {
        get
        {
            // After a new scene becomes active, a new root is found or made there, and the old one
            // stays with its scene.
            if (sceneManagersRoot == null || sceneManagersRoot.scene != UnityEngine.SceneManagement.SceneManager.GetActiveScene())
            {
                sceneManagersRoot = GetManagerRoot(name: SCENE_NAME);
            }
            return sceneManagersRoot.transform;
        }
    }

    private static GameObject GetPersistentManagerRoot(string name)
    {
        // GameObject.Find only returns active objects, so an inactive root with this name is not
        // found and a new one is created.
        GameObject managerRoot = GameObject.Find(name: name);
        if (managerRoot == null)
        {
            managerRoot = new GameObject(name: name);
        }
        return managerRoot;
    }

    private static GameObject GetManagerRoot(string name)
    {
        GameObject managerRoot = GameObjectUtility.FindInCurrentSceneRoot(name);
        if (managerRoot == null)
        {
            managerRoot = new GameObject(name: name);
        }
        return managerRoot;
    }
}
