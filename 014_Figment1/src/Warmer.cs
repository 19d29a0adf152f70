/*
 * Calls EnsureExistence on each manager type in two groups. WarmApplication runs the
 * WarmPersistentManagers list and then shader warmup. WarmScene runs the scene manager list.
 */
using UnityEngine;
using ZaldeLix.Persistence;

public static class Warmer{
	public static void WarmApplication() {
		WarmPersistentManagers();
		WarmShaders();
	}

	public static void WarmScene() {
		WarmSceneManagers();
	}

	public static void WarmSceneManagers() {
		ActivatableManager.EnsureExistence();
		CameraManager.EnsureExistence();
		CombatManager.EnsureExistence();
		DialogueManager.EnsureExistence();
		HarmableManager.EnsureExistence();
		IngameUIManager.EnsureExistence();
		InventoryManager.EnsureExistence();
		NavMeshManager.EnsureExistence();
		PlayerManager.EnsureExistence();
		PoolManager.EnsureExistence();
		SpiderManager.EnsureExistence();
		TriggerManager.EnsureExistence();
	}

	public static void WarmPersistentManagers() {
		AchievementManager.EnsureExistence();
		AudioListenerManager.EnsureExistence();
		CollectibleManager.EnsureExistence();
		InputManager.EnsureExistence();
		LocalizationManager.EnsureExistence();
		ObjectiveManager.EnsureExistence();
		PersistenceManager.EnsureExistence();
		SaveManager.EnsureExistence();
		ScreenFadeManager.EnsureExistence();
		SoundManager.EnsureExistence();
		VariableManager.EnsureExistence();
	}

	public static void WarmShaders() {
		// Unity's WarmupAllShaders prewarms every shader variant currently loaded, so that cost is
		// paid during this call rather than on first use.
		Shader.WarmupAllShaders();
	}
}
