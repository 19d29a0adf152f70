/*
 * Describes loaded scenes as text: the active scene's bracketed name, then all open scenes in
 * parentheses in SceneManager index order, e.g. "[Main] ([Main] [HUD])".
 */
using System.Text;
using UnityEngine.SceneManagement;

namespace ZaldeLix.CoreEnvironment
{
	using SceneManager = UnityEngine.SceneManagement.SceneManager;
	public static class Scene
	{
		public static string GetSceneState ()
		{
			return string.Format ("{0} ({1})", GetActiveScene (), GetOpenScenes ());
		}

		public static string GetActiveScene ()
		{
			return GetSceneName (SceneManager.GetActiveScene());
		}

		public static string GetOpenScenes ()
		{
			// With a count below one the list part is an empty string, so GetSceneState ends in
			// "()".
			int count = SceneManager.sceneCount;

			if (count < 1)
			{
				return string.Empty;
			}

			StringBuilder stringBuilder = new StringBuilder (GetSceneName (SceneManager.GetSceneAt (0)));
			for (int i = 1; i < count; i++)
			{
				stringBuilder.Append (' ');
				stringBuilder.Append (GetSceneName (SceneManager.GetSceneAt (i)));
			}

			return stringBuilder.ToString ();
		}

		private static string GetSceneName (UnityEngine.SceneManagement.Scene scene)
		{
			return string.Format ("[{0}]", scene.name);
		}
	}
}
