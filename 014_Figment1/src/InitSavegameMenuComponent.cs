/*
 * Loads the newest autosave for the main menu across several frames and then signals that the menu
 * is ready. Start calls Initialize, which takes the save data request and starts a timeout clock.
 * Each Update then polls three requests in a fixed chain: save data, then the autosave header,
 * then the disk read. Each finished request clears itself and starts the next. The final step
 * picks the entry point to resume, preloads its assets and flags that a save exists. Every path,
 * including failure, timeout and skipLoad, ends in InvokeInitialized, which sets the background
 * and then raises onInitialized.
 */
using ZaldeLix;
using UnityEngine;
using UnityEngine.Events;
using ZaldeLix.Persistence;
using System.Threading.Tasks;
using ZaldeLix.Async;
using System;

public sealed class InitSavegameMenuComponent : MonoBehaviour {
    public UnityEvent onPreInitialize, onInitialized;

    [Tooltip("EntryPoint to resume from first time after completing the game")]
    public SceneEntryPoint gameCompleteStartEntryPoint = SceneEntryPoint.W00_L00_E04;

    [Tooltip("Entrypoint to resume if the savegame has an invalid scene")]
    public SceneEntryPoint sceneInvalidBackup = SceneEntryPoint.W00_L00_E01;

    /// <summary>
    /// Header taken from the finished header request and held only until LoadNewest hands it to the
    /// disk read. Null here means no autosave header was found.
    /// </summary>
    private SaveDataHeader header;

    /// <summary>
    /// Pending requests for each stage of the chain. A non-null value means that stage is still
    /// being polled.
    /// </summary>
    private AsyncResult<SaveDataHeader> headerResult;
    private AsyncResult<SaveData> saveDataResult;
    private AsyncResult<bool> saveReadResult;

    public float timeOut = 5f;
    public bool skipLoad;

    public SaveLoaderMenuComponent saveLoaderMenuComponent;
    public NewGameMenuComponent newGameMenuComponent;
    public MainMenuBackgroundController backgrounds;
    /// <summary>
    /// Time at which loading started. Null means no load is pending, so the timeout check does
    /// nothing.
    /// </summary>
    private float? initTime;

    private void Start() {
        Initialize();
    }

    private void Update() {
        // The stages are polled in chain order, so a request that finishes at once can be picked
        // up by the next stage in the same frame.
        UpdateSaveDataResult();

        UpdateHeaderResult();

        UpdateMemoryReadResult();

        DoTimeOutTimer();
    }

    private void DoTimeOutTimer() {
        // With timeOut 5 and initTime 10.0, this fires on the first frame after Time.time passes
        // 15.0. Clearing all three requests stops any late result from continuing the chain.
        if (initTime != null
            && Time.time > initTime + timeOut) {
            // We timed out.
            initTime = null;
            headerResult = null;
            saveDataResult = null;
            saveReadResult = null;

            InvokeInitialized();
        }
    }

    private void UpdateSaveDataResult() {
        // Cache the SaveData
        if (saveDataResult != null
            && saveDataResult.IsCompleted) {
            var saveData = saveDataResult.Result;

            saveDataResult = null;
            header = null;

            // Asks for the header of the autosave slot. UpdateHeaderResult picks up the result.
            headerResult = saveData.GetHeaderAsync(saveData.AutoSaveIdentifier);
        }
    }

    private void UpdateMemoryReadResult() {
        if (saveReadResult != null
        && saveReadResult.IsCompleted) {
            // A failed read still finishes initialization, but HasSaveGame is left unset.
            if (!saveReadResult.Result) {
                saveReadResult = null;
                initTime = null;
                InvokeInitialized();
                return;
            }

            SaveManager.Instance.LoadGlobal();

            saveReadResult = null;

            initTime = null;

            // Setup Entrypoint based on save state
            var didDefeatState = VariableManager.Get(Variable.PhoneDefeatState) == 1;

            var hasQueuedEntryPoint = SceneManager.QueuedEntryPoint.HasValue;

            // The entry point is replaced when the defeat variable is 1, even if one is already
            // queued, or when no valid entry point was queued. In both cases the loader is put
            // into entry-point mode and told to save.
            if (didDefeatState || !hasQueuedEntryPoint) {
                saveLoaderMenuComponent.loadMode = SaveLoaderMenuComponent.LoadMode.EntryPoint;
                saveLoaderMenuComponent.ShouldSave = true;

                SaveManager.Instance.IsRestartCacheDirty = true;

                if (didDefeatState) {
                    // Game was completed the first time if this executes
                    BedLog.Log($"Game was just completed. Setting target level to {gameCompleteStartEntryPoint}");

                    // Moving the variable from 1 to 2 makes the completion branch run only once.
                    VariableManager.Set(Variable.PhoneDefeatState, 2);
                    SceneManager.QueuedEntryPoint = gameCompleteStartEntryPoint;
                } else if (!hasQueuedEntryPoint) {
                    BedLog.Log($"Failed to read valid entrypoint from save file. Placing the player in {sceneInvalidBackup}");

                    // This should only happen if somehow the scene pulled from save data is invalid
                    // Happens if a player switches their environment data for instance
                    SceneManager.QueuedEntryPoint = sceneInvalidBackup;
                }
            }

            // Preload QueuedEntryPoint if needed
            var queuedMapping = SceneManager.GetSceneMapping(SceneManager.QueuedEntryPoint.Value);

            // By this point QueuedEntryPoint always has a value, because it was either already
            // queued or was set above, so the Value read just before this is safe.
            saveLoaderMenuComponent.Initialize();
            queuedMapping.LoadAssetsAsync();

            NewGameMenuComponent.HasSaveGame = true;

            InvokeInitialized();
        }
    }

    private void Initialize() {
        onPreInitialize.Invoke();

        if (skipLoad) {
            InvokeInitialized();
            return;
        }

        // A second call while save data is already pending does not restart the request or the
        // timer.
        if (saveDataResult == null) {
            // Only load the savedata memory if it doesn't already exist
            // This will cause issues if we switch between user profiles
            // without exiting the game, but that's an edge case we don't
            // have to be concerned with
            saveDataResult = PersistenceManager.SaveData;
            initTime = Time.time;
        }
    }

    private void UpdateHeaderResult() {
        if (headerResult != null
        && headerResult.IsCompleted) {
            header = headerResult.Result;
            headerResult = null;

            // LoadNewest is called here with the header just stored. It either starts the disk
            // read or, with no header, finishes initialization.
            LoadNewest();
        }
    }

    /// <summary>
    /// The background is set before onInitialized is raised, so listeners see the menu with its
    /// background already in place.
    /// </summary>
    private async ValueTask InvokeInitialized() {
        await backgrounds.SetBackground();

        onInitialized.Invoke();
    }

    public void LoadNewest() {
        // Load newest save game
        if (header != null) {
            // The header is cleared once the read has started, so a later call does not read the
            // same save again.
            saveReadResult = SaveManager.Instance.ReadFromDisk(header);

            header = null;
        } else {
            InvokeInitialized();
            initTime = null;
        }
    }
}
