/*
 * Runs every scene change as a state machine held by a persistent singleton and moved forward once
 * per frame. A load request builds a SceneTransition and may start a save. It then steps through
 * SceneState values in one of two ways: a fade-out followed by a Single-mode load of the target,
 * or a load screen loaded first with the target loaded additively beside it. SetState does the
 * entry work for each state, while UpdateState polls fades, async loads and pending save-data
 * loads to decide when to move on. Scene lookups use dictionaries that Initialize builds from
 * sceneMappings. SceneEntryPoint values pack world, scene and entry bits into one integer.
 */
using System;
using UnityEngine;
using ZaldeLix;
using ZaldeLix.Utility;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using ZaldeLix.State;
using ZaldeLix.Assets;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZaldeLix.Async;
using LinqExtensions;
using Figment;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Provides methods for starting scene transitions. This is the only object in
/// the game that should call Scene[Name/Index].LoadScene() directly.
/// 
/// It is a singleton; Only one will exist at run-time, and it will persist
/// across scenes unless explicitly allowed otherwise.
/// </summary>
public sealed class SceneManager : MonoBehaviour, IStateClearable,
                                       IManualLocalizationMigrator
{
    private const int LOAD_COMPLETE_WAIT_FRAMES = 4;

    /// <summary>
    /// Used to track what state the Scene change is in
    /// </summary>
    public enum SceneState
    {
        None,
        /// <summary>
        /// Only held inside one SetState call; its entry work picks the next state at once.
        /// </summary>
        SceneTransitionActivation,
        IntermediateSceneStartTransition,
        IntermediateSceneLoad,
        IntermediateSceneReady,
        /// <summary>
        /// Direct mode starts here and skips the intermediate states.
        /// </summary>
        TargetSceneStartTransition,
        TargetSceneLoad,
        TargetSceneReady,
        IntermediateSceneEndTransition,
        TargetSceneStart,
    }

    /// <summary>
    /// The scene change mode to use
    /// </summary>
    public enum LoadMode
    {
        /// <summary>
        /// Fade out, then load the target in Single mode.
        /// </summary>
        DirectTransition,
        /// <summary>
        /// Load the load screen first, then load the target additively and wait for player input
        /// before starting it.
        /// </summary>
        UseLoadscreen
    }

    /// <summary>
    /// Both accessors go through Instance, so subscribing or unsubscribing can create the manager.
    /// SetState re-enters itself from SceneTransitionActivation, so handlers get the state it hands
    /// off to twice and never see SceneTransitionActivation itself.
    /// </summary>
    public static event Action<SceneState> OnStateChanged
    {
        add { Instance.onStateChanged.Subscribe(value); }
        remove { Instance.onStateChanged.Unsubscribe(value); }
    }

    /// <summary>
    /// Only SetState changes it. While it is None, UpdateState does nothing.
    /// </summary>
    public static SceneState State { get; private set; }

    /// <summary>
    /// Holds the load started by SetOperation. UpdateState sets it back to null when
    /// IntermediateSceneLoad or TargetSceneLoad sees it complete.
    /// </summary>
    public static SceneLoadOperation CurrentSceneOperation { get; private set; }
    /// <summary>
    /// Set by LoadSceneInternal and cleared when TargetSceneStart is entered. IsChangingScene and
    /// NextEntryPoint read it.
    /// </summary>
    public static SceneTransition CurrentSceneTransition { get; private set; }

    /// <summary>
    /// Static cache behind CurrentSceneMapping. ClearState resets it to null so the next read scans
    /// again.
    /// </summary>
    static SceneMapping currentSceneMapping;

    public static SceneMapping CurrentSceneMapping
    {
        get
        {
            // Matches the active Unity scene's name against sceneMappings. The loop does not stop
            // at the first hit, so with duplicate names the last mapping wins. If nothing matches,
            // the cache stays null and the scan repeats on every read.
            if (currentSceneMapping == null)
            {
                var activeSceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
                foreach (var mapping in Instance.sceneMappings)
                {
                    if (mapping.Name == activeSceneName)
                    {
                        currentSceneMapping = mapping;
                    }
                }
            }

            return currentSceneMapping;
        }

        set
        {
            BedLog.Log("SceneManager", $"Scenemapping is now [{value}]");
            currentSceneMapping = value;
        }
    }

    /// <summary>
    /// Is the CurrentSceneOperation complete?
    /// </summary>
    private bool OperationComplete { get { return CurrentSceneOperation != null && CurrentSceneOperation.IsCompleted; } }

    /// <summary>
    /// Source for the lookup dictionaries built in Initialize and for the name and Scene scans. The
    /// empty default lets those loops run before the editor assigns the array.
    /// </summary>
    public SceneMapping[] sceneMappings = new SceneMapping[0];

    public LoadScreenAudio loadScreenAudio;

    public SceneMapping splashScreen;

    /// <summary>
    /// Loaded in Single mode when IntermediateSceneStartTransition is entered. UnloadUnusedAssets
    /// never unloads the bundles it depends on.
    /// </summary>
    public SceneMapping loadScreen;

    public SceneMapping mainMenu;

    /// <summary>
    /// When false, UnloadUnusedAssets returns at once, so no bundles, unused assets or garbage are
    /// released between scenes.
    /// </summary>
    public bool unloadAssetsBetweenScenes = true;

    /// <summary>
    /// Raised last in HandleTargetSceneStart, after input is enabled, time is unpaused and the
    /// fade-in has started.
    /// </summary>
    private SafeAction onLevelFadeIn = new SafeAction();
    /// <summary>
    /// Subscribe to when the scene fades in ("OnLevelFinishedLoading")
    /// </summary>
    public static event Action OnLevelFadeIn
    {
        add { Instance.onLevelFadeIn.Subscribe(value); }
        // With no instance, removing a handler does nothing, instead of going through Instance,
        // which would create a manager.
        remove
        {
            if (!HasInstance)
            {
                return;
            }
            Instance.onLevelFadeIn.Unsubscribe(value);
        }
    }

    /// <summary>
    /// Raised by LoadSceneInternal before the new SceneTransition is built, so handlers still see
    /// the outgoing CurrentSceneMapping.
    /// </summary>
    private SafeAction onExitLevel = new SafeAction();
    /// <summary>
    /// Subscribe to when the any scene fades out ("OnLevelBeingUnloaded")
    /// </summary>
    public static event Action OnExitLevel
    {
        add { Instance.onExitLevel.Subscribe(value); }
        // Same rule as OnLevelFadeIn's remove: nothing happens when no instance exists.
        remove
        {
            if (!HasInstance)
            {
                return;
            }
            Instance.onExitLevel.Unsubscribe(value);
        }
    }

    private SafeAction<SceneState> onStateChanged = new SafeAction<SceneState>();

    /// <summary>
    /// True from LoadSceneInternal until TargetSceneStart is entered. That is before the fade-in
    /// ends and before State returns to None.
    /// </summary>
    public static bool IsChangingScene { get { return CurrentSceneTransition != null; } }

    public static SceneEntryPoint EntryPoint
    {
        get
        {
            var mapping = CurrentSceneMapping;
            // Falls back to Splash when no mapping matches the active scene.
            return mapping?.ToEntrypoint() ?? SceneEntryPoint.Splash;
        }

        // Resolves through GetSceneMapping, which throws ArgumentOutOfRangeException for an entry
        // point whose scene has no mapping.
        private set { CurrentSceneMapping = GetSceneMapping(value); }
    }

    public static SceneIdentifier Scene
    {
        get
        {
            var sceneMapping = CurrentSceneMapping;
            return sceneMapping?.ToSceneIdentifier() ?? SceneIdentifier.BrivonoSplash;
        }
    }

    public static World World
    {
        get
        {
            var mapping = CurrentSceneMapping;
            return mapping?.ToWorld() ?? World.None;
        }
    }

    public static string SceneName
    {
        get
        {
            // The empty string is returned only when no instance exists. With an instance,
            // TryGetValue writes null into sceneName for scenes missing from IDs.
            string sceneName = string.Empty;
            
            if (HasInstance)
            {
                instance.sceneNames.IDs.TryGetValue((int)Scene, out sceneName);
            }

            return sceneName;
        }
    }

    /// <summary>
    /// Names of scenes using manual localization. This is separated from the SceneManager so it can be independently overriden by players.
    /// </summary>
    [Serializable]
    public class SceneNames
    {

        /// <summary>
        /// Inspector-assigned names. Initialize copies these fields, not the hidden LocalizationID
        /// ones, into IDs.
        /// </summary>
        [Header("Hub")]
        [LocalizationMigration("W00_L00")]
        public Localization LOCALIZATION_W00_L00;
        [LocalizationMigration("W00_L01")]
        public Localization LOCALIZATION_W00_L01;

        [Header("Freedom Isles")]
        [LocalizationMigration("W01_L01")]
        public Localization LOCALIZATION_W01_L01;
        [LocalizationMigration("W01_L02")]
        public Localization LOCALIZATION_W01_L02;
        [LocalizationMigration("W01_L03")]
        public Localization LOCALIZATION_W01_L03;
        [LocalizationMigration("W01_L04")]
        public Localization LOCALIZATION_W01_L04;
        [LocalizationMigration("W01_L05")]
        public Localization LOCALIZATION_W01_L05;
        [LocalizationMigration("W01_L06")]
        public Localization LOCALIZATION_W01_L06;

        [Header("Clockwork Town")]
        [LocalizationMigration("W02_L01")]
        public Localization LOCALIZATION_W02_L01;
        [LocalizationMigration("W02_L02")]
        public Localization LOCALIZATION_W02_L02;
        [LocalizationMigration("W02_L03")]
        public Localization LOCALIZATION_W02_L03;
        [LocalizationMigration("W02_L04")]
        public Localization LOCALIZATION_W02_L04;
        [LocalizationMigration("W02_L05")]
        public Localization LOCALIZATION_W02_L05;
        [LocalizationMigration("W02_L06")]
        public Localization LOCALIZATION_W02_L06;

        [LocalizationMigration("W03_L01")]
        public Localization LOCALIZATION_W03_L01;
        [LocalizationMigration("W03_L02")]
        public Localization LOCALIZATION_W03_L02;
        [LocalizationMigration("W03_L03")]
        public Localization LOCALIZATION_W03_L03;

        [Header("Finale")]
        [LocalizationMigration("W03_L04")]
        public Localization LOCALIZATION_W03_L04;
        [LocalizationMigration("W03_L05")]
        public Localization LOCALIZATION_W03_L05;
        [LocalizationMigration("W03_L06")]
        public Localization LOCALIZATION_W03_L06;

        /// <summary>
        /// Hidden fields that only MigrateLocalization reads, to fill the matching Localization
        /// fields.
        /// </summary>
        [HideInInspector]
        public LocalizationID W00_L00;

        [HideInInspector]
        public LocalizationID W00_L01;

        [HideInInspector]
        public LocalizationID W01_L01;

        [HideInInspector]
        public LocalizationID W01_L02;

        [HideInInspector]
        public LocalizationID W01_L03;

        [HideInInspector]
        public LocalizationID W01_L04;

        [HideInInspector]
        public LocalizationID W01_L05;

        [HideInInspector]
        public LocalizationID W01_L06;

        [HideInInspector]
        public LocalizationID W02_L01;

        [HideInInspector]
        public LocalizationID W02_L02;

        [HideInInspector]
        public LocalizationID W02_L03;

        [HideInInspector]
        public LocalizationID W02_L04;

        [HideInInspector]
        public LocalizationID W02_L05;

        [HideInInspector]
        public LocalizationID W02_L06;

        [HideInInspector]
        public LocalizationID W03_L01;

        [HideInInspector]
        public LocalizationID W03_L02;

        [HideInInspector]
        public LocalizationID W03_L03;

        [HideInInspector]
        public LocalizationID W03_L04;

        [HideInInspector]
        public LocalizationID W03_L05;

        [HideInInspector]
        public LocalizationID W03_L06;

        /// <summary>
        /// Keyed by SceneIdentifier cast to int. It stays empty until Initialize runs, so earlier
        /// lookups find nothing.
        /// </summary>
        public Dictionary<int, string> IDs = new Dictionary<int, string>();

        /// <summary>
        /// Fills IDs from the Localization fields through their conversion to string. Running it
        /// again overwrites the same keys rather than adding new ones.
        /// </summary>
        public void Initialize()
        {
            IDs[(int)SceneIdentifier.W00_L00] = LOCALIZATION_W00_L00;
            IDs[(int)SceneIdentifier.W00_L01] = LOCALIZATION_W00_L01;

            IDs[(int)SceneIdentifier.W01_L01] = LOCALIZATION_W01_L01;
            IDs[(int)SceneIdentifier.W01_L02] = LOCALIZATION_W01_L02;
            IDs[(int)SceneIdentifier.W01_L03] = LOCALIZATION_W01_L03;
            IDs[(int)SceneIdentifier.W01_L04] = LOCALIZATION_W01_L04;
            IDs[(int)SceneIdentifier.W01_L05] = LOCALIZATION_W01_L05;
            IDs[(int)SceneIdentifier.W01_L06] = LOCALIZATION_W01_L06;

            IDs[(int)SceneIdentifier.W02_L01] = LOCALIZATION_W02_L01;
            IDs[(int)SceneIdentifier.W02_L02] = LOCALIZATION_W02_L02;
            IDs[(int)SceneIdentifier.W02_L03] = LOCALIZATION_W02_L03;
            IDs[(int)SceneIdentifier.W02_L04] = LOCALIZATION_W02_L04;
            IDs[(int)SceneIdentifier.W02_L05] = LOCALIZATION_W02_L05;
            IDs[(int)SceneIdentifier.W02_L06] = LOCALIZATION_W02_L06;

            IDs[(int)SceneIdentifier.W03_L01] = LOCALIZATION_W03_L01;
            IDs[(int)SceneIdentifier.W03_L02] = LOCALIZATION_W03_L02;
            IDs[(int)SceneIdentifier.W03_L03] = LOCALIZATION_W03_L03;
        }

        /// <summary>
        /// Reduces the entry point to its scene bits with GetScene, then looks that scene up. On a
        /// miss, TryGetValue overwrites the empty start value with null.
        /// </summary>
        public string GetID(SceneEntryPoint entryPoint)
        {
            string id = string.Empty;
            var scene = SceneManager.GetScene(entryPoint);
            IDs.TryGetValue((int)scene, out id);

            return id;
        }

        /// <summary>
        /// Returns null when the scene has no entry.
        /// </summary>
        public string GetID(SceneIdentifier scene)
        {
            string id;
            IDs.TryGetValue((int)scene, out id);

            return id;
        }
    }

    /// <summary>
    /// Names of scenes using manual localization. This is defined in the SceneManger Start script in the editor. For unit tests, this will need to be manually assigned.
    /// </summary>
    public SceneNames sceneNames;

    /// <summary>
    /// Mapping of SceneEntryPoints to SceneMappings
    /// </summary>
    Dictionary<int, SceneMapping> entryPointToSceneMapping;

    /// <summary>
    /// Mapping of SceneIndexes to SceneMappings
    /// </summary>
    Dictionary<int, SceneMapping> sceneIDToSceneMapping;
    
    /// <summary>
    /// Set by Start or EnsureExistence, and both call Initialize right after, so the lookup
    /// dictionaries are built whenever those paths have set it.
    /// </summary>
    static SceneManager instance = null;
    /// <summary>
    /// Guards EnsureExistence while CreateManager is awaited, so repeated Instance reads do not
    /// start a second creation. During that wait, instance stays null and Instance returns null.
    /// </summary>
    static bool isCreating = false;

    // Singleton object
    public static SceneManager Instance
    {
        // Every read calls EnsureExistence, which returns at once when an instance already exists.
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public static bool HasInstance
    {
        get { return instance != null; }
    }

    public static bool IsMenu
    {
        // Compares only the active Unity scene's name. It does not consult mainMenu or the current
        // mapping.
        get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu"; }
    }

    /// <summary>
    /// The destination entry point while a transition runs, otherwise null. GetState prefers it
    /// over EntryPoint.
    /// </summary>
    public static SceneEntryPoint? NextEntryPoint
    {
        get
        {
            var transition = CurrentSceneTransition; // Cache this as it might get modified during this
            return transition?.To.ToEntrypoint();
        }
    }

    public static string GetSceneName(SceneIdentifier sceneIdentifier)
    {
        string name;
        // Unlike SceneName, this goes through Instance, so it can create the manager. It returns
        // null for scenes not in IDs.
        Instance.sceneNames.IDs.TryGetValue((int)sceneIdentifier, out name);
        return name;
    }

    /// <summary>
    /// Reuses a SceneManager already in the loaded scenes before asking ManagerManager to create
    /// one. Because the method is async void, callers carry on as soon as the await begins. If
    /// creation throws, finally still resets isCreating, and the exception leaves the method before
    /// instance is assigned.
    /// </summary>
    public static async void EnsureExistence()
    {
        if (instance != null || isCreating)
        {
            return;
        }

        var manager = FindObjectOfType<SceneManager>();
        if (manager == null)
        {
            isCreating = true;
            try
            {
                manager = await ManagerManager.CreateManager<SceneManager>();
            }
            finally
            {
                isCreating = false;
            }
        }

        // Initialize runs here for a found or created manager. If Start runs afterwards, it sees
        // instance == this and does not initialize again.
        instance = manager;
        manager.Initialize();
    }

    // Use this for initialization
    void Start()
    {

        // If an instance doesn't already exist, then first make this class an
        // instance.
        if (instance == null)
        {
            // The first instance claims the singleton and builds its lookups at once.
            instance = this;
            Initialize();
        }
        // Otherwise, there is at least one other instance of SceneManager in
        // the current scene. That means this is an extra instance that should
        // be destroyed.
        else if (instance != this)
        {
            BedLog.LogWarning(this, "Multiple Scene Managers in scene.");
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Polls the state machine every frame. Unity does not call Update on a disabled component,
        // so nothing advances then.
        UpdateState();
    }

    /// <summary>
    /// True while a save started by a transition runs. HandleSceneTransitionData does not start
    /// another save while it is set.
    /// </summary>
    public bool SavePending { get; private set; }
    /// <summary>
    /// Set when TargetSceneLoad is entered for a level scene and cleared by SaveManager's
    /// OnPostLoad. TargetSceneLoad waits on it.
    /// </summary>
    public bool LoadPending { get; private set; }

    public static SceneEntryPoint? QueuedEntryPoint 
    {
        get { return queuedEntryPoint; }
        // In this class, SetState(IReader) assigns it only when it is empty, and it is cleared on
        // TargetSceneStart or by ClearState.
        set
        {
            BedLog.Log("SceneManager", "Queued EntryPoint set to " + (value.HasValue ? value.Value.ToString() : "None"));
            queuedEntryPoint = value;
        }

    }

    #region Loading/Restarting Scenes
    
    public static void RestartScene()
    {
        // Reloads whatever EntryPoint resolves to, which is Splash when the active scene has no
        // mapping.
        LoadScene(EntryPoint, LoadMode.UseLoadscreen, doSave: false); // No need to save
    }

    public static void LoadScene(SceneIdentifier target, LoadMode mode, bool doSave = true)
    {
        // Negative identifiers only log and return. Other unmapped values reach
        // GetSceneMapping(int) and throw ArgumentOutOfRangeException.
        if ((int)target < 0)
        {
            BedLog.LogError("SceneManager", "Trying to goto invalid scene. Aborting.");
            return;
        }

        Instance.LoadSceneInternal(GetSceneMapping(target), mode, doSave);
    }

    public static void LoadScene(SceneEntryPoint target, LoadMode mode, bool doSave = true)
    {
        // Looks for the exact entry point first, then falls back to the mapping for its scene.
        Instance.LoadSceneInternal(GetSceneMapping(target), mode, doSave);
    }

    public static void LoadScene(SceneMapping target, LoadMode mode, bool doSave = true)
    {
        Instance.LoadSceneInternal(target, mode, doSave);
    }

    public static void UnloadLoadScene()
    {
        // Only asks for the load-screen scene to be unloaded. State and CurrentSceneTransition are
        // left unchanged.
        Instance.loadScreen.UnloadSceneAsync();
    }

    void LoadSceneInternal(SceneMapping target, LoadMode mode, bool doSave = true)
    {
        // This check only logs. Execution continues, the running transition object is replaced and
        // State goes back to SceneTransitionActivation.
        if (CurrentSceneTransition != null)
        {
            BedLog.LogError(this, "Already in a scene transition");
        }

        // Exit listeners run before CurrentSceneTransition is replaced.
        Instance.onExitLevel.Invoke();

        // From is the cached current mapping and may be null if the active scene matches no
        // mapping. The constructor turns DoSave off when To is not a level scene.
        CurrentSceneTransition = new SceneTransition(CurrentSceneMapping, target, mode, doSave);
        AnalyticsManager.OnSceneExit(CurrentSceneTransition);

        BedLog.Log(this, $"New SceneTransition: {CurrentSceneTransition.From} > {CurrentSceneTransition.To}");

        // Entering this state calls HandleSceneTransitionData, which moves on to the first real
        // state within this same call.
        SetState(SceneState.SceneTransitionActivation);
    }

    #endregion

    #region State Behavior
    /// <summary>
    /// Set up the SceneTransition. Figure out what operation type to use
    /// </summary>
    /// <param name="transition"></param>
    void HandleSceneTransitionData(SceneTransition transition)
    {
        // The save starts here, in the outgoing scene, before any fade or load. Save checks the
        // active scene: outside a level it runs the callback at once, so SavePending is cleared
        // before this method continues.
        if (transition.DoSave)
        {
            // If a save is already pending, no new save is started; the load mode is still chosen
            // below.
            if (!SavePending)
            {
                SavePending = true;
                Save(() =>
                {
                    SavePending = false;
                });
            }
        }
        // Prepare for scene transition
        switch (transition.LoadMode)
        {
            case LoadMode.DirectTransition:
                // Fade out of current scene
                // In TargetSceneStartTransition wait for fade, then switch to TargetSceneLoad
                SetState(SceneState.TargetSceneStartTransition);
                break; // Wait for post-load callback.

            case LoadMode.UseLoadscreen:
                // if LoadScreenMode is specified, then we need to use that
                // Fade out, go to the LoadScreen scene in [IntermediateSceneTransitionStart],
                // transition to [IntermediateSceneLoad]

                // Wait for load fade out and [IntermediateSceneLoad] to finish
                SetState(SceneState.IntermediateSceneStartTransition);
                break;
        }
    }

    /// <summary>
    /// Return control to the player in the target scene and fade it in
    /// </summary>
    void HandleTargetSceneStart()
    {
        // Input and time are restored before the fade-in starts and before onLevelFadeIn handlers
        // run, so those handlers see an unpaused game.
        InputManager.ActivateInputSet(InputSet.Game);
        TimeManager.Instance.UnPauseGame();

        ScreenFadeManager.ScreenFader.FadeIn();

        onLevelFadeIn.Invoke();
    }
    #endregion

    #region State Management

    /// <summary>
    /// Queue up a new background operation to load the given scene asynchronously
    /// </summary>
    /// <param name="sceneMapping">The scene to load</param>
    /// <param name="sceneLoadMode">The mode to use for scene loading</param>
    void SetOperation(SceneMapping sceneMapping, UnityEngine.SceneManagement.LoadSceneMode sceneLoadMode)
    {
        // Only logs when an operation is already tracked. The old reference is overwritten and is
        // no longer polled.
        if (CurrentSceneOperation != null)
        {
            BedLog.LogError(this, "Cannot set new operation! There is already an operation (" + CurrentSceneOperation.SceneMapping.Name + ") in progress");
        }

        // High priority lasts until SetState enters None or TargetSceneReady, which set it back to
        // Low.
        Application.backgroundLoadingPriority = ThreadPriority.High;
        CurrentSceneOperation = sceneMapping.LoadSceneAsync(sceneLoadMode);
    }

    /// <summary>
    /// Updates to the next state if the current state's operation is complete
    /// </summary>
    void UpdateState()
    {
        // Handle waiting for background operations before kicking off the next one
        switch (State)
        {
            case SceneState.None: return;

            case SceneState.IntermediateSceneStartTransition:
                // Waits for the fade-out that started together with the load-screen load before
                // letting that load activate.
                if (ScreenFadeManager.IsFading)
                {
                    return;
                }

                SetState(SceneState.IntermediateSceneLoad);
                break;

            case SceneState.IntermediateSceneLoad:
                if (!OperationComplete)
                {
                    return;
                }

                // Clearing the finished operation lets the next SetOperation run without logging
                // an error.
                CurrentSceneOperation = null;
                SetState(SceneState.IntermediateSceneReady);
                break;

            case SceneState.IntermediateSceneReady:
                // Both the fade and LoadScreen.IsLoaded must be done. Only then are old bundles
                // released and the target loaded additively beside the load screen.
                if (ScreenFadeManager.IsFading || !LoadScreen.IsLoaded)
                {
                    return;
                }

                // By now the Single-mode load-screen load has replaced the From scene, so only the
                // load screen remains loaded.
                UnloadUnusedAssets(CurrentSceneTransition.From, CurrentSceneTransition.To);

                SetOperation(CurrentSceneTransition.To, LoadSceneMode.Additive);
                SetState(SceneState.TargetSceneLoad);

                break;

            case SceneState.TargetSceneStartTransition:
                // Direct mode started the Single-mode target load when this state was entered, so
                // only the fade-out is awaited here.
                if (ScreenFadeManager.IsFading)
                {
                    return;
                }

                SetState(SceneState.TargetSceneLoad);
                break; 

            case SceneState.TargetSceneLoad:
                // Three conditions: no fade is running, the async load is complete, and for level
                // scenes SaveManager's post-load callback has arrived.
                if (ScreenFadeManager.IsFading || !OperationComplete || LoadPending)
                {
                    return;
                }

                CurrentSceneOperation = null;
                SetState(SceneState.TargetSceneReady);
                break;

            case SceneState.TargetSceneReady:
	            // Load-screen mode waits for the player. As grouped, it moves on only when no fade
	            // runs and either Select was pressed or touch is enabled and a mouse button was
	            // pressed. For example, with touch disabled, a click alone leaves it waiting.
	            if (CurrentSceneTransition.LoadMode == LoadMode.UseLoadscreen)
	            {
		            if (!InputManager.MenuAction.Select.WasPressed &&
		                (!InputManager.TouchEnabled || !InputManager.AnyMouseButtonWasPressed) ||
		                ScreenFadeManager.IsFading)
		            {
			            return;
		            }
	            }

                SetState(SceneState.TargetSceneStart);
                break;

            case SceneState.TargetSceneStart:
                // Stays here until the fade-in started by HandleTargetSceneStart ends, then
                // returns to None.
                if (!ScreenFadeManager.IsFading)
                {
                    SetState(SceneState.None);
                }
                break;
        }
    }

    void SetIdle(bool isIdle)
    {
    }

    /// <summary>
    /// Assign state and start new operation if necessary
    /// </summary>
    /// <param name="state">the state to assign</param>
    void SetState(SceneState state)
    {
        BedLog.Log(this, $"State: [{state}]");
        // State is assigned before the entry work, so nested SetState calls made by that work
        // overwrite it. The final onStateChanged reports whatever State holds after them.
        State = state;

        switch (state)
        {
            // We're not doing anything, utilize all CPU time
            case SceneState.None:
                Application.backgroundLoadingPriority = ThreadPriority.Low;
                break;

            case SceneState.SceneTransitionActivation:
                // Re-enters SetState through HandleSceneTransitionData, so this state never stays
                // current after this call.
                HandleSceneTransitionData(CurrentSceneTransition);
                break;

            case SceneState.IntermediateSceneStartTransition:
                // The load-screen load and the fade-out start together. UpdateState waits for the
                // fade before allowing activation.
                SetOperation(loadScreen, LoadSceneMode.Single);
                ScreenFadeManager.ScreenFader.FadeOut();
                break;

            case SceneState.IntermediateSceneLoad:
                // Lets the load-screen operation activate. UpdateState then polls for its
                // completion.
                CurrentSceneOperation.AllowSceneActivation = true;
                break;

            case SceneState.IntermediateSceneReady:
                // Time stays paused from here until HandleTargetSceneStart unpauses it.
                TimeManager.Instance.PauseGame();
                break;

            case SceneState.TargetSceneStartTransition:
                // Direct mode loads the target in Single mode, which replaces the loaded scenes
                // once it activates.
                SetOperation(CurrentSceneTransition.To, LoadSceneMode.Single);
                ScreenFadeManager.ScreenFader.FadeOut();
                break;

            case SceneState.TargetSceneLoad:
                SetIdle(true);
                // Decided by name through the level regex. Only those scenes wait for
                // SaveManager's OnPostLoad.
                bool isInGameWorld = IsLevelInGameWorld(CurrentSceneTransition.To.Name);
                if (isInGameWorld) // Only level scenes need save datas.
                {
                    LoadPending = true;
                    SaveManager.OnPostLoad += () =>
                    {
                        LoadPending = false;
                    };
                }

                // The mapping switches to the target here, before the scene finishes loading, so
                // EntryPoint, Scene and World already report the destination.
                CurrentSceneMapping = CurrentSceneTransition.To;

                // Becomes true when moving from one level scene to another, and is never reset
                // here. For example, W01_L01 to W01_L02 sets it, while MainMenu to W01_L01 leaves
                // it as it was.
                SaveManager.Instance.IsRestartCacheDirty = SaveManager.Instance.IsRestartCacheDirty || (isInGameWorld && IsLevelInGameWorld(CurrentSceneTransition.From));

                if (CurrentSceneTransition.LoadMode == LoadMode.DirectTransition)
                {
                    // In direct mode, activation of the Single-mode target is allowed only now,
                    // after the fade-out has finished.
                    CurrentSceneOperation.AllowSceneActivation = true;
                }

                TimeManager.Instance.PauseGame();
                break;

            case SceneState.TargetSceneReady:
                SetIdle(false);
                // Loading is finished, so background loading priority drops back to Low.
                Application.backgroundLoadingPriority = ThreadPriority.Low;
                break;

            case SceneState.TargetSceneStart:
                // The transition and queued entry point are cleared before the fade-in, so
                // IsChangingScene is already false while TargetSceneStart waits on the fade.
                CurrentSceneTransition = null;
                QueuedEntryPoint = null;
                HandleTargetSceneStart();
                break;
        }

        onStateChanged.Invoke(State);
    }

    void UnloadUnusedAssets(SceneMapping from, SceneMapping to)
    {
        // Skips everything when the option is off or either mapping has no Owner.
        if (!unloadAssetsBetweenScenes || from.Owner == null || to.Owner == null)
        {
            return;
        }

        var loadScreenBundles = loadScreen.Owner.InclusiveDependencies;
        // Releases bundles that From needs but neither To nor the load screen needs. For example,
        // From {A,B,C}, To {B} and load screen {C} unload only A.
        var unloadBundles = from.Owner.InclusiveDependencies.Except(to.Owner.InclusiveDependencies).Except(loadScreenBundles).ToArray();

        foreach (var bundle in unloadBundles)
        {
            bundle.UnloadSelf();
        }

        // After the bundles are released, Unity's unused-asset sweep and a full GC reclaim what
        // they held. This runs during IntermediateSceneReady.
        Resources.UnloadUnusedAssets();
        GC.Collect();
        BedLog.Log(this, "Unloading complete");
    }
    #endregion

    #region SceneMappings

    public static bool IsLevelInGameWorld()
    {
        // Uses the active Unity scene's name, not CurrentSceneMapping.
        return IsLevelInGameWorld(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    public static bool IsLevelInGameWorld(SceneIdentifier scene)
    {
        // Uses the enum member's name as the scene name.
        return IsLevelInGameWorld(scene.ToString());
    }

    public static bool IsLevelInGameWorld(SceneMapping scene)
    {
        // A null mapping counts as not a level.
        return scene != null && IsLevelInGameWorld(scene.Name);
    }

    public static bool IsLevelInGameWorld(string name)
    {
        // Matches names such as W01_L03, W1_L2 or W01_L03_Demo. Extra text such as W01_L03_Boss,
        // or a lowercase w, does not match.
        return Regex.IsMatch(name, @"^W\d+_L\d+(_(D|d)emo)?$");
    }

    /// <summary>
    /// Get the entry point value without the scene value.
    /// </summary>
    /// <param name="entryPoint"></param>
    /// <returns></returns>
    public static int GetEntry(SceneEntryPoint entryPoint)
    {
        // Entry points pack the world in the top 8 bits, the scene in bits 16 to 23 and the entry
        // in the low 16 bits. For example, 0x02030005 gives entry 5.
        return (int)entryPoint & 0xFFFF;
    }

    public static SceneEntryPoint GetSceneEntrypoint(Scene scene)
    {
        // Builds an entry point with entry 0 and world 0. For example, identifier 3 gives
        // 0x00030000, for which IsEntryPointPlayable is false.
        return (SceneEntryPoint)(((int)GetSceneIdentifier(scene)) << 16);
    }

    public static SceneIdentifier GetSceneIdentifier(Scene scene)
    {
        var mapping = GetSceneMapping(scene);
        if (mapping != null)
        {
            return mapping.ToSceneIdentifier();
        }

        // Scenes with no mapping report BrivonoSplash.
        return SceneIdentifier.BrivonoSplash;
    }

    public static SceneMapping GetSceneMapping(Scene scene)
    {
        // Linear scan comparing Unity Scene values. It returns the first match or null and, unlike
        // the int overload, does not throw.
        foreach (var mapping in Instance.sceneMappings)
        {
            if (mapping.Scene == scene)
            {
                return mapping;
            }
        }

        return null;
    }

    public static SceneMapping GetSceneMapping(SceneEntryPoint entryPoint)
    {
        SceneMapping sceneMapping;
        // An exact entry point registered in Initialize wins. Otherwise the scene bits choose the
        // scene's mapping, which throws if that scene has no mapping either.
        if (Instance.entryPointToSceneMapping.TryGetValue((int)entryPoint, out sceneMapping))
        {
            return sceneMapping;
        }

        var scene = GetScene(entryPoint);
        var fallbackMapping = GetSceneMapping(scene);

        return fallbackMapping;
    }

    public static SceneMapping GetSceneMapping(SceneIdentifier scene)
    {
        return GetSceneMapping((int)scene);
    }

    public static SceneMapping GetSceneMapping(int scene)
    {
        SceneMapping mapping;
        // Throws instead of returning null, so callers of the identifier and entry point overloads
        // must pass scenes that have a mapping.
        if (Instance.sceneIDToSceneMapping.TryGetValue(scene, out mapping))
        {
            return mapping;
        }
        else
        {
            throw new ArgumentOutOfRangeException("Scene index " + scene + " not found in sceneMapping array");
        }
    }

    public static SceneIdentifier GetScene(SceneEntryPoint entryPoint)
    {
        // Masks bits 16 to 23 only, so the world byte is ignored. For example, 0x02030005 gives
        // scene 3.
        return (SceneIdentifier)(((int)entryPoint & 0xFF0000) >> 16);
    }

    public static World GetWorld(SceneEntryPoint entryPoint)
    {
        // The shift is done on uint, so a world value with the top bit set is not sign-extended.
        // For example, 0x02030005 gives world 2.
        return (World)((uint)entryPoint >> 24);
    }

    public static bool IsEntryPointPlayable(SceneEntryPoint entryPoint)
    {
        // Playable means a world value above zero. Entry points built by GetSceneEntrypoint have
        // world 0 and never count.
        return ((int)GetWorld(entryPoint)) > 0;
    }

    #endregion

    #region Initialization

    void Initialize()
    {
        // Set localized scene names from defaults if empty
        sceneNames.Initialize();

        // Both dictionaries are rebuilt from scratch, so running Initialize again does not collide
        // with old keys.
        entryPointToSceneMapping = new Dictionary<int, SceneMapping>();
        sceneIDToSceneMapping = new Dictionary<int, SceneMapping>();

        // A duplicate entry point throws from Add. A duplicate scene identifier keeps the first
        // mapping in array order.
        foreach (var mapping in sceneMappings)
        {
            if (mapping.MetaData.HasKey(SceneMappingExtensions.ENTRYPOINT))
            {
                var entryPoint = mapping.ToEntrypoint();
                entryPointToSceneMapping.Add((int)entryPoint, mapping);
            }

            if (mapping.MetaData.HasKey(SceneMappingExtensions.SCENE))
            {
                var scene = mapping.ToSceneIdentifier();
                if (!sceneIDToSceneMapping.ContainsKey((int)scene))
                {
                    sceneIDToSceneMapping.Add((int)scene, mapping);
                }
            }
        }

        // Is a child of the persistent root object:
        transform.parent = ManagerRoot.PersistentRoot;

        // Every scene load, including the additive target beside the load screen, goes through
        // HandleSceneLoaded.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += HandleSceneLoaded;
        // Starts idle with Low background loading priority.
        SetState(SceneState.None);
    }

    void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        BedLog.Log(this, "Active scene: " + scene.name);
        // Makes each newly loaded scene active. In load-screen mode, the additively loaded target
        // therefore becomes active instead of the load screen.
        UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
    }
    #endregion

    #region queEntryPoint
    static SceneEntryPoint? queuedEntryPoint;
    /// <summary>
    /// Saves only when the active scene is a level. There, SaveManager is given a combined delegate
    /// that runs callback and then ForceFlushToDisk. Outside levels, callback alone runs,
    /// synchronously.
    /// </summary>
    void Save(Action callback)
    {
        if (IsLevelInGameWorld())
        {
            SaveManager.Instance.Save(true, callback + (Action)(() => { SaveManager.Instance.ForceFlushToDisk(); }));
        }
        else
        {
            callback();
        }
    }

    public void ClearState()
    {
        // Resets the static scene state, so CurrentSceneMapping is scanned again from the active
        // scene on the next read.
        currentSceneMapping = null;
        QueuedEntryPoint = null;
    }

    #endregion

    public static void GetState(IWriter writer)
    {
        // Writes the destination while a transition runs, so state saved mid-transition records
        // where the player is going.
        writer.Write((int)(NextEntryPoint ?? EntryPoint));
    }

    public static void SetState(IReader reader)
    {
        SceneEntryPoint storedEntry = (SceneEntryPoint)reader.ReadInt32();

        BedLog.Log(Instance, $"Stored entrypoint is ({storedEntry})");
        // A different stored entry point is only queued, not loaded, and only when nothing is
        // queued yet. An equal one leaves the queue alone.
        if (EntryPoint != storedEntry)
        {
            BedLog.Log(Instance, $"Stored entrypoint is different from current ({EntryPoint})");
            if (!QueuedEntryPoint.HasValue)
            {
                QueuedEntryPoint = storedEntry;
            }
        }
    }

    public override string ToString()
    {
        return "SceneManager";
    }

    public void MigrateLocalization()
    {
        // Overwrites each listed Localization field with its hidden LocalizationID's string form.
        sceneNames.LOCALIZATION_W00_L00 = (Localization)sceneNames.W00_L00.ToString();
        sceneNames.LOCALIZATION_W00_L01 = (Localization)sceneNames.W00_L01.ToString();
        sceneNames.LOCALIZATION_W01_L01 = (Localization)sceneNames.W01_L01.ToString();
        sceneNames.LOCALIZATION_W01_L02 = (Localization)sceneNames.W01_L02.ToString();
        sceneNames.LOCALIZATION_W01_L03 = (Localization)sceneNames.W01_L03.ToString();
        sceneNames.LOCALIZATION_W01_L04 = (Localization)sceneNames.W01_L04.ToString();
        sceneNames.LOCALIZATION_W01_L05 = (Localization)sceneNames.W01_L05.ToString();
        sceneNames.LOCALIZATION_W01_L06 = (Localization)sceneNames.W01_L06.ToString();
        sceneNames.LOCALIZATION_W02_L01 = (Localization)sceneNames.W02_L01.ToString();
        sceneNames.LOCALIZATION_W02_L02 = (Localization)sceneNames.W02_L02.ToString();
        sceneNames.LOCALIZATION_W02_L03 = (Localization)sceneNames.W02_L03.ToString();
        sceneNames.LOCALIZATION_W02_L04 = (Localization)sceneNames.W02_L04.ToString();
        sceneNames.LOCALIZATION_W02_L05 = (Localization)sceneNames.W02_L05.ToString();
        sceneNames.LOCALIZATION_W02_L06 = (Localization)sceneNames.W02_L06.ToString();
        sceneNames.LOCALIZATION_W03_L01 = (Localization)sceneNames.W03_L01.ToString();
        sceneNames.LOCALIZATION_W03_L02 = (Localization)sceneNames.W03_L02.ToString();
        sceneNames.LOCALIZATION_W03_L03 = (Localization)sceneNames.W03_L03.ToString();
    }


    /// <summary>
    /// Describes one requested change. From may be null, but To must not be, because the
    /// constructor reads it.
    /// </summary>
    public class SceneTransition
    {


        /// <summary>
        /// The scene state related to saving information for restarting a level.
        /// </summary>
        public enum SaveState
        {
            NoSave,
            DoSave,
            HasSaved,
        }

        public SceneMapping From { get; private set; }
        public SceneMapping To { get; private set; }
        public LoadMode LoadMode { get; private set; }

        public Boolean DoSave { get; private set; }

        public SceneTransition(SceneMapping from, SceneMapping to, LoadMode loadMode, Boolean doSave)
        {
            From = from;
            To = to;
            LoadMode = loadMode;
            DoSave = doSave;

            // Saving is kept only for level targets, so a move to a non-level scene never saves
            // even when doSave was true.
            if (!SceneManager.IsLevelInGameWorld(To.ToSceneIdentifier()))
            {
                DoSave = false;
            }
        }
    }
}
