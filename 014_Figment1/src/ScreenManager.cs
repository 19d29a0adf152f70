/*
 * Lazily created singleton that polls Screen.width and Screen.height every frame and raises
 * OnScreenSizeChanged(width, height) when either differs from the last recorded size. The instance
 * is found in the scene or created on a new GameObject on first access. Initialize records the
 * current size, so no event fires for the starting size.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using UnityEngine;

public sealed class ScreenManager : MonoBehaviour
{
	private static ScreenManager instance;
	public static ScreenManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}
	public static bool HasInstance => instance != null;

    private SafeAction<int, int> onScreenSizeChanged = new SafeAction<int, int>();
    public static event Action<int, int> OnScreenSizeChanged
    {
        // Subscribing through Instance creates the manager if needed, so listeners can subscribe
        // before any ScreenManager exists.
        add { Instance.onScreenSizeChanged.Subscribe(value); }
        // Unsubscribing checks HasInstance first, so removing a handler never creates a manager.
        remove { if (HasInstance) Instance.onScreenSizeChanged.Unsubscribe(value); }
    }

    private int screenWidth;
    private int screenHeight;


    public static void EnsureExistence()
    {
		if (instance != null)
			return;

		ScreenManager manager = FindObjectOfType<ScreenManager>();
		if (manager == null)
		{
			GameObject go = new GameObject(nameof(ScreenManager), typeof(ScreenManager));
			manager = go.GetComponent<ScreenManager>();
		}
		instance = manager;
		manager.Initialize();
	}

	private void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple Screen Managers in scene.");
			// Destroy(this) removes only the extra component; its GameObject stays.
			Destroy(this);
		}
	}

	private void OnDestroy()
	{
        // Drops every subscriber when the manager goes away.
        onScreenSizeChanged.Clear();
	}

	private void Update()
	{
        if (Screen.width != screenWidth || Screen.height != screenHeight)
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            InvokeScreenSizeChanged();
        }
    }

	private void Initialize()
	{
        screenWidth = Screen.width;
        screenHeight = Screen.height;
        transform.parent = ManagerRoot.SceneRoot;
	}

    private void InvokeScreenSizeChanged() => onScreenSizeChanged.Invoke(screenWidth, screenHeight);
}
