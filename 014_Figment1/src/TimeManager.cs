/*
 * Singleton that owns Time.timeScale. Pausing sets the scale to 0, pauses audio and records the
 * real time of the pause. Unpausing sets the scale to 1 and pushes the slowdown deadline back by
 * the paused duration. SetTimeScale applies a temporary scale until a deadline measured in
 * Time.realtimeSinceStartup, which is unaffected by the scale itself. Once that deadline passes,
 * Update restores defaultTimeScale. The instance is found or created on first access and moved
 * under the persistent manager root.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using System;
using UnityEngine;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Controls slowing down and pausing time when in different states: paused, in a cutscene, etc.
/// </summary>
public sealed class TimeManager : MonoBehaviour
{
    /// <summary>
    /// Value restored after a temporary slowdown ends. Unpausing and Initialize set 1 directly
    /// instead.
    /// </summary>
    public static int defaultTimeScale = 1;

	#region // === INITIALIZE ===

	private static TimeManager instance = null;
    public static TimeManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }
    public static bool HasInstance => instance != null;

    // Pausing
    private bool isPaused;
    /// <summary>
    /// Real-time deadline for the current temporary scale. Its initial 0 means Update resets the
    /// scale on the first unpaused frame.
    /// </summary>
    private float timescaleResetTime;
    private float pauseTime;

    private SafeAction<bool> pauseStateChanged = new SafeAction<bool>();
    public static event Action<bool> PauseStateChanged
    {
        add { Instance.pauseStateChanged.Subscribe(value); }
        remove { if (HasInstance) Instance.pauseStateChanged.Unsubscribe(value); }
    }

    private static void EnsureExistence()
    {
        if (instance != null) return;

        TimeManager manager = FindObjectOfType<TimeManager>();
        if (manager == null)
        {
            GameObject go = new GameObject(nameof(TimeManager), typeof(TimeManager));
            manager = go.GetComponent<TimeManager>();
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
            Log.WarningNoContext("Multiple Time Managers in scene.");
            Destroy(this);
        }
    }

    private void Initialize()
    {
        TimeScale = 1.0f;
        isPaused = false;
        AudioListener.pause = false;
        // Placed under the persistent root rather than the scene root.
        transform.parent = ManagerRoot.PersistentRoot;
    }

    #endregion

    #region // === PROPERTIES ===

    public static bool IsManagerLoaded => instance != null;
    private float TimeScale { 
        get => Time.timeScale;
        set
        {
            // Skips the write when the scale is already at that value, so the per-frame reset in
            // Update changes nothing once the scale is back to default.
            if(Time.timeScale == value){ return; }
            Time.timeScale = value;
        }
    }

	public static bool IsPaused => Instance.isPaused;

    #endregion

    #region // === UPDATE ===

    private void Update()
    {
        // Deadlines are not checked while paused, so a pause cannot end a slowdown.
        if (isPaused == false)
        {
            // Stop any slowdown/tic effects if we can.
            if (Time.realtimeSinceStartup > timescaleResetTime) { ResetTimeScale(); }
        }
    }

    #endregion

    #region // === UPDATE TIME ===
    private void ResetTimeScale()
    {
        TimeScale = defaultTimeScale;
    }

    // Support for Pausing.
    public void PauseGame()
    {
		// A scale of 0 stops scaled time. The pause moment is recorded in real time for
		// UnPauseGame.
		TimeScale = 0.0f;
        isPaused = true;
        AudioListener.pause = true;
        pauseTime = Time.realtimeSinceStartup;
        pauseStateChanged.Invoke(true);
    }
    public void UnPauseGame()
    {
        TimeScale = 1.0f;
        isPaused = false;
        AudioListener.pause = false;
        // Shifts the deadline by the paused length. For example, with a deadline at 13 s, pausing
        // at 11 s and unpausing at 16 s moves it to 18 s.
        timescaleResetTime += Time.realtimeSinceStartup - pauseTime;
        pauseStateChanged.Invoke(false);
    }
    public void TogglePause()
    {
        if (isPaused)
            UnPauseGame();
        else
            PauseGame();
    }

    /// <summary>
    /// This function sets the time scale of the game to a specified amount for a specified length of time.
    /// Does nothing while the game is paused.
    /// </summary>
    public void SetTimeScale(float targetScale, float length)
    {
        // The deadline is measured from now in real seconds. For example, SetTimeScale(0.2, 3) at
        // 10 s holds 0.2 until 13 s.
        if (IsPaused) return;

        TimeScale = targetScale;
        timescaleResetTime = Time.realtimeSinceStartup + length;
    }

    #endregion
}
