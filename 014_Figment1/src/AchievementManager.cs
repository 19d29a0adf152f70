/*
 * Runs achievement tracking as a scene-persistent singleton MonoBehaviour. It holds an
 * AchievementStorage of per-run copies and an IAchievementPlatform that receives grants and
 * progress updates. SetProgress and AddProgress clamp progress and only move it forward. They push
 * the part the cloud has not yet seen to the platform, then raise OnAchievementChanged, which
 * Initialize wires to analytics. When the platform returns cloud data, the storage is updated and
 * a consistency pass resends any local progress or completions the platform lacks. Save state goes
 * through GetState/SetState, which delegate to the storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix;
using ZaldeLix.State;
using ZaldeLix.Utility;
using ZaldeLix.Versioning;
using UnityEngine;
using ZaldeLix.LegacyManagers;

public sealed class AchievementManager : MonoBehaviour, IStateClearable
{
    private static AchievementManager instance;
    /// <summary>
    /// Backs the public event. Handlers are added and removed through SafeAction rather than a
    /// plain delegate field.
    /// </summary>
    private readonly SafeAction<Achievement> onAchievementChanged = new SafeAction<Achievement>();
    /// <summary>
    /// Turned off by the -noachievements command-line argument in Initialize. Every public progress
    /// method checks it.
    /// </summary>
    private bool achievementsEnabled = true;

    private IAchievementPlatform platform;
    public AchievementStorage storage;

    public event Action<Achievement> OnAchievementChanged
    {
        add => onAchievementChanged.Subscribe(value);
        remove => onAchievementChanged.Unsubscribe(value);
    }

    /// <summary>
    /// Reading Instance finds or creates the manager, so it is never null once accessed.
    /// </summary>
    public static AchievementManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public bool IsAchievementsEnabled => achievementsEnabled;

    /// <summary>
    /// Reuses a manager already in the scene before creating a new GameObject. Either way,
    /// Initialize runs once here and Start later skips it, because instance already matches.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance != null)
        {
            return;
        }

        AchievementManager achievementManager = FindObjectOfType<AchievementManager>();
        if (achievementManager == null)
        {
            GameObject go = new GameObject("AchievementManager", typeof(AchievementManager));
            achievementManager = go.GetComponent<AchievementManager>();
        }

        instance = achievementManager;
        achievementManager.Initialize();
    }

    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
            return;
        }

        if (instance != this)
        {
            BedLog.LogWarning("Multiple Achievement Managers in scene.", "D:\\figment\\Assets\\Scripts\\Achievements\\AchievementManager.cs");
            // Destroys only this component, not its GameObject, so the first registered manager
            // stays the singleton.
            Destroy(this);
        }
    }

    /// <summary>
    /// Static and does not call EnsureExistence, so it reports false, rather than creating a
    /// manager, when none exists yet.
    /// </summary>
    public static bool IsConnected => instance != null 
                                        && instance.IsAchievementsEnabled 
                                        && instance.platform != null 
                                        && instance.platform.IsConnected();

    private bool CheckPlatform()
    {
        if (platform == null)
        {
            BedLog.Log("No Platform active!", "D:\\figment\\Assets\\Scripts\\Achievements\\AchievementManager.cs");
            return false;
        }

        return true;
    }

   public void ConnectUser()
    {
        if (CheckPlatform() && IsAchievementsEnabled)
        {
            platform.ConnectUser(OnReceivePlatformAchievementData);
        }
    }

    /// <summary>
    /// Callback handed to platform.ConnectUser. The cloud values must be merged into storage first,
    /// so the consistency check compares local progress against fresh cloud numbers.
    /// </summary>
    public void OnReceivePlatformAchievementData(List<Achievement> achievements)
    {
        storage.CloudUpdate(achievements);
        VerifyLocalRemoteConsistency();
    }

    /// <summary>
    /// Iterates over a ToList snapshot of the stored achievements. The change event fires before
    /// storage.Clear, so handlers still see each achievement's old progress. Clear resets local
    /// progress only; CloudProgress keeps its value.
    /// </summary>
    public void WipeAllProgress()
    {
        if (CheckPlatform() && IsAchievementsEnabled)
        {
            foreach (Achievement achievement in storage.CurrentAchievements.Values.ToList())
            {
                platform.SetAchievementProgress(achievement, 0);
                onAchievementChanged.Invoke(achievement);
            }
            storage.Clear();
            BedLog.Log("Wiped all cloud achievements!", "D:\\figment\\Assets\\Scripts\\Achievements\\AchievementManager.cs");
        }
    }

    /// <summary>
    /// Sets absolute progress but never lowers it. Example with 5 steps, Progress 2 and
    /// CloudProgress 3: SetProgress(id, 7) clamps to 5. Since 5 &gt; 2 and 5 &gt; 3, CloudProgress
    /// becomes 5, and because 5 &gt;= 5 the platform gets a grant instead of a progress value.
    /// </summary>
    public void SetProgress(int achievementID, int progress)
    {
        if (CheckPlatform() && IsAchievementsEnabled)
        {
            Achievement instance = storage.GetAchievementInstance(achievementID);
            int adjustedProgress = Mathf.Clamp(progress, 0, instance.progressSteps);
            if (adjustedProgress > instance.Progress)
            {
                instance.Progress = adjustedProgress;
                if (adjustedProgress > instance.CloudProgress)
                {
                    instance.CloudProgress = adjustedProgress;
                    if (instance.IsAchieved)
                    {
                        platform.GrantAchievement(instance);
                    }
                    else
                    {
                        platform.SetAchievementProgress(instance, adjustedProgress);
                    }
                }
                // Raised whenever local progress rose, even if the cloud already had that much and
                // nothing was sent to the platform.
                onAchievementChanged.Invoke(instance);
            }
        }
    }

    /// <summary>
    /// Adds a relative amount and sends only the difference the cloud has not seen as an increment.
    /// Example with 10 steps, Progress 4, CloudProgress 4 and amount 3: the clamped result is 7,
    /// the increment is 3, and CloudProgress becomes 7. A negative amount never passes the check
    /// below, so it changes nothing.
    /// </summary>
    public void AddProgress(int achievementID, int amount)
    {
        if (CheckPlatform() && IsAchievementsEnabled)
        {
            Achievement instance = storage.GetAchievementInstance(achievementID);
            int adjustedProgress = Mathf.Clamp(instance.Progress + amount, 0, instance.progressSteps);
            if (adjustedProgress > instance.Progress)
            {
                instance.Progress = adjustedProgress;
                if (adjustedProgress > instance.CloudProgress)
                {
                    int increment = adjustedProgress - instance.CloudProgress;
                    instance.CloudProgress = adjustedProgress;
                    platform.IncrementAchievementProgress(instance, increment);
                }
                onAchievementChanged.Invoke(instance);
            }
        }
    }

    public void GetState(IWriter writer)
    {
        storage.GetState(writer);
    }

    public void SetState(IReader reader)
    {
        storage.SetState(reader);
    }


    /// <summary>
    /// Every call adds another analytics subscription to the change event. The manager is
    /// reparented under the persistent manager root. When no platform is assigned, a
    /// LogAchievements platform is used. A non-null platform is initialized and connected, either
    /// now or once the global save has loaded.
    /// </summary>
    private void Initialize()
    {
        OnAchievementChanged += AnalyticsManager.OnAchievementChanged;

        if (CommandLineArgumentUtility.ContainsArgument("-noachievements"))
        {
            achievementsEnabled = false;
        }

        storage = new AchievementStorage();
        transform.parent = ManagerRoot.PersistentRoot;

        platform = null;
        if (ZaldeLix.Versioning.Version.Metadata.TryGetValue("Achievements", out bool metadata))
        {
        }

        if (platform == null)
        {
            platform = new LogAchievements();
        }
        else
        {
            platform.Initialize();

            if(SaveManager.Instance.HasLoadedGlobal)
            {
                ConnectUser();
            }
            else
            {
                SaveManager.OnGlobalLoad += OnOnGlobalLoadConnect;
            }
        }
    }

    /// <summary>
    /// Unsubscribes itself after the first global-load notification, so the user is connected only
    /// once through this path.
    /// </summary>
    void OnOnGlobalLoadConnect()
    {
        ConnectUser();
        SaveManager.OnGlobalLoad -= OnOnGlobalLoadConnect;
    }

    /// <summary>
    /// For each stored achievement, sends any local progress the cloud lacks as an increment, then
    /// grants if the achievement is complete locally or by cloud count but the platform reports it
    /// unachieved. isAchieved is read once, before either grant. So when both completion checks
    /// hold, GrantAchievement is called twice in the same pass.
    /// </summary>
    void VerifyLocalRemoteConsistency()
    {
        foreach (Achievement achievement in storage.CurrentAchievements.Values)
        {
            if (achievement.Progress > achievement.CloudProgress)
            {
                int remainder = achievement.Progress - achievement.CloudProgress;
                platform.IncrementAchievementProgress(achievement, remainder);
                BedLog.Log("Fixed progress inconsistency for achievement " + achievement.name, "D:\\figment\\Assets\\Scripts\\Achievements\\AchievementManager.cs");
            }
            bool isAchieved = platform.IsAchieved(achievement);
            if (achievement.IsAchieved && !isAchieved)
            {
                platform.GrantAchievement(achievement);
                BedLog.Log("Fixed completion inconsistency for achievement " + achievement.name, "D:\\figment\\Assets\\Scripts\\Achievements\\AchievementManager.cs");
            }
            if (achievement.CloudProgress == achievement.progressSteps && !isAchieved)
            {
                platform.GrantAchievement(achievement);
                BedLog.Log("Fixed remote completion failure for achievement " + achievement.name, "D:\\figment\\Assets\\Scripts\\Achievements\\AchievementManager.cs");
            }
        }
    }

    /// <summary>
    /// Implements IStateClearable by zeroing local progress in storage.
    /// </summary>
    public void ClearState()
    {
        storage.Clear();
    }
}
