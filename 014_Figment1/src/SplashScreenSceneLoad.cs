/*
 * Describes where the splash screen goes next. Load acts once and either loads a scene or entry
 * point, quits, or starts loading restart data. For the restart mode, Update must be called each
 * frame: it polls that load and restarts the scene when it completes.
 */
using System;
using ZaldeLix.Async;
using ZaldeLix.Utility;
using UnityEngine.SceneManagement;

[Serializable]
public sealed class SplashScreenSceneLoad
{
	public SplashScreenSceneLoadMode mode;
	public SceneIdentifier scene;
	public SceneEntryPoint entryPoint;
	public bool useLoadScreen = false;

	private bool hasLoaded;
	private AsyncResult<bool> restartPreparationResult;

	public void Update () {
		// The result is cleared before restarting so Restart runs once.
		if(restartPreparationResult != null && restartPreparationResult.IsCompleted) {
			restartPreparationResult = null;
			Restart();
		}
	}

	public void Load () {
		// Repeated calls are ignored, so a skip and a normal finish can't load twice.
		if (hasLoaded) {
			return;
		}

		hasLoaded = true;
		switch (mode) {
			case SplashScreenSceneLoadMode.EntryPoint:
				SceneManager.LoadScene(entryPoint, useLoadScreen ? SceneManager.LoadMode.UseLoadscreen : SceneManager.LoadMode.DirectTransition, true);
				break;
			case SplashScreenSceneLoadMode.ExitGame:
				ExitGame();
				break;
			case SplashScreenSceneLoadMode.RestartScene:
				PrepareRestart();
				break;
			default:
				SceneManager.LoadScene(scene, useLoadScreen ? SceneManager.LoadMode.UseLoadscreen : SceneManager.LoadMode.DirectTransition, true);
				break;
		}
	}

	private void ExitGame () {
		UnityEngine.Application.Quit();
	}

	private void PrepareRestart () {
		// Only one restart-data load is started.
		if(restartPreparationResult == null) {
			restartPreparationResult = SaveManager.Instance.LoadRestartDataAsync();
		}
	}

	private void Restart () {
		SceneManager.RestartScene();
	}

	public static SplashScreenSceneLoad GetDefault () {
		return new SplashScreenSceneLoad {
			mode = SplashScreenSceneLoadMode.Scene,
			scene = SceneIdentifier.W00_L00,
			entryPoint = SceneEntryPoint.W01_L01_E01,
			useLoadScreen = false,
		};
	}

	public enum SplashScreenSceneLoadMode
	{
		Scene,
		EntryPoint,
		ExitGame,
		RestartScene
	}
}
