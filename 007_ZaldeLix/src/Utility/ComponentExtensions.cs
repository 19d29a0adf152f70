/*
 * Tells whether a component belongs to a given scene or the active one; a null or destroyed
 * component reports false rather than reaching its gameObject.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.Utility
{
	using SceneManager = UnityEngine.SceneManagement.SceneManager;
	public static class ComponentExtensions
	{
		public static bool IsOwnedByCurrentScene(this Component component) => component.IsOwnedByScene(SceneManager.GetActiveScene());

		public static bool IsOwnedByScene(this Component component, Scene scene)
		{
			if (component == null)
				return false;

			return component.gameObject.IsPartOfScene(scene);
		}
	}
}
