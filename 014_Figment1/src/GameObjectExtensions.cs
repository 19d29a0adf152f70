/*
 * Tests whether a GameObject belongs to a given scene, or to the active scene. A null object gives
 * false, and Unity's overloaded == also treats destroyed objects as null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameObjectExtensions
{
    public static bool IsOwnedByCurrentScene(this GameObject gameObject)
    {
        return gameObject.IsOwnedByScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
    }

    public static bool IsOwnedByScene(this GameObject gameObject, Scene scene)
    {
        if (gameObject == null)
        {
            return false;
        }

        return gameObject.scene == scene;
    }
}
