/*
 * Singleton UI root created through ManagerManager, either from a bundle prefab or as a bare
 * object, and kept under the persistent root. It looks up its child saving indicator, loading
 * indicator and Graphy performance monitor on demand, searching inactive children too, and caches
 * them. The monitor is shown or hidden to follow the CheatPerformanceMonitor setting. Because
 * EnsureExistence is async void, Instance can return null while creation is still awaiting.
 */
using ZaldeLix;
using ZaldeLix.Assets;
using UnityEngine;
using ZaldeLix.Cheats;
using ZaldeLix.LegacyManagers;

public sealed class PersistentUIManager : MonoBehaviour
{
	private static PersistentUIManager instance;

	private static bool isCreating;

	public BundleMapping buttonHintsBundle;

	private SavingIndicator savingIndicator;

	private LoadingIndicator loadingIndicator;

	private Tayx.Graphy.GraphyManager graphyManager;

	public static bool HasInstance => instance != null;

	public static PersistentUIManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}

	private void Start()
	{
		if (!HasInstance)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple persistent UI Managers in scene.");
			UnityEngine.Object.Destroy(this);
		}
	}

	public static async void EnsureExistence()
	{
		// A call made while creation is pending returns without creating a second manager.
		if (!(instance != null) && !isCreating)
		{
			PersistentUIManager persistentUIManager = UnityEngine.Object.FindObjectOfType<PersistentUIManager>();
			if (persistentUIManager == null)
			{
				isCreating = true;
				try
				{
					persistentUIManager = await ManagerManager.CreateManager<PersistentUIManager>();
				}
				finally
				{
					// Resetting in finally keeps a failed creation from blocking later attempts.
					isCreating = false;
				}
				// Replaces the "(Clone)" suffix that Instantiate adds to the name.
				persistentUIManager.name = "PersistentUIManager";
			}
			instance = persistentUIManager;
			// Start later sees instance equal to this, so Initialize is not run twice.
			persistentUIManager.Initialize();
		}
	}

	private void Initialize()
	{
		base.transform.SetParent(ManagerRoot.PersistentRoot, worldPositionStays: false);
		SaveManager.Configuration.CheatPerformanceMonitor.OnValueChanged += HandleTogglePerformanceMonitor;
		// Applies the current setting at once, rather than waiting for the first change.
		HandleTogglePerformanceMonitor(SaveManager.Configuration.CheatPerformanceMonitor);
	}

	private void HandleTogglePerformanceMonitor(bool active)
	{
		GraphyManager.gameObject.SetActive(active);
	}

	public static Tayx.Graphy.GraphyManager GraphyManager
	{
		get
		{
			if (Instance.graphyManager == null)
			{
				Instance.graphyManager = Instance.GetComponentInChildren<Tayx.Graphy.GraphyManager>(includeInactive: true);
			}
			return Instance.graphyManager;
		}
	}

	public static SavingIndicator SavingIndicator
	{
		get
		{
			if (Instance.savingIndicator == null)
			{
				Instance.savingIndicator = Instance.GetComponentInChildren<SavingIndicator>(includeInactive: true);
			}
			return Instance.savingIndicator;
		}
	}

	public static LoadingIndicator LoadingIndicator
	{
		get
		{
			if (Instance.loadingIndicator == null)
			{
				Instance.loadingIndicator = Instance.GetComponentInChildren<LoadingIndicator>(includeInactive: true);
			}
			return Instance.loadingIndicator;
		}
	}

	[Cheat]
	public static void ToggleFPSCounter()
	{
		// Flipping the setting raises OnValueChanged, which shows or hides the monitor.
		SaveManager.Configuration.CheatPerformanceMonitor.Value = !SaveManager.Configuration.CheatPerformanceMonitor;
	}
}
