/*
 * Tells whether a component's GameObject belongs to a given scene or to the active scene; a null
 * or destroyed component gives false.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ComponentExtensions
{
	public static bool IsOwnedByCurrentScene(this Component component)
	{
		return component.IsOwnedByScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene());
	}

	public static bool IsOwnedByScene(this Component component, Scene scene)
	{
		if (component == null)
		{
			return false;
		}

		return component.gameObject.IsOwnedByScene(scene);
	}
}
