/*
 * Keeps a singleton record of which collectibles the player owns, as one flag per CollectibleType
 * value, plus a lookup from type to its Collectible data built from the serialized array. The
 * instance is found in the scene or created through ManagerManager on first access, while Start
 * handles copies already placed in a scene. AddCollectible sets a flag, raises
 * OnCollectiblesChanged and sends an analytics event with the running total. GetState and SetState
 * write and read the flag array, and after a load Update runs a one-off check that completes the
 * collect-all achievement when every flag is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using Figment;
using ZaldeLix.LegacyManagers;

/// <summary>
/// The LOCALIZATION_ fields are filled from the LocalizationID fields by MigrateLocalization, and
/// they are the fields CollectibleUI displays.
/// </summary>
[Serializable]
public sealed class Collectible
{
    public CollectibleType linkedType;
    [Tooltip("The title text for the collectible.")]
    [LocalizationMigration("title")] public Localization LOCALIZATION_title;
    public LocalizationID title;
    [LocalizationMigration("description")] public Localization LOCALIZATION_description;
    [Tooltip("The description text for the collectible.")]
    public LocalizationID description;
    [Tooltip("The sprite displayed in the trophy menu.")]
    public Sprite sprite;
}

public sealed class CollectibleManager : MonoBehaviour, IStateClearable, IManualLocalizationMigrator
{
    private static CollectibleManager instance;
    /// <summary>
    /// Set while an awaited creation is pending, so repeated EnsureExistence calls don't start a
    /// second one.
    /// </summary>
    private static bool isCreating;

    public Collectible[] collectibles;
    /// <summary>
    /// Indexed by the enum value cast to int; indices outside 0..Length-1 count as not collected
    /// and can't be added.
    /// </summary>
    private bool[] collected;
    private static Dictionary<CollectibleType, Collectible> collectibleLookup;
    private SafeAction<Collectible, bool> onCollectiblesChanged = new SafeAction<Collectible, bool>();

    /// <summary>
    /// Static and only ever set to true, by SetStateInternal; with the flag below it limits the
    /// consistency check to a single run.
    /// </summary>
    private static bool stateLoaded;
	private static bool progressConsistencyCheckCompleted;

	public static CollectibleManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <summary>
    /// Replaces the lookup immediately and fills it only after the awaited manager arrives, so
    /// until then readers see an empty dictionary. Duplicate linkedType entries overwrite earlier
    /// ones.
    /// </summary>
    private static async Task SetupDictionary()
    {
        collectibleLookup = new Dictionary<CollectibleType, Collectible>();
        CollectibleManager collectibleManager = await ManagerManager.CreateManager<CollectibleManager>("", false);

        // A null result leaves the lookup empty rather than throwing.
        if (collectibleManager == null)
        {
            return;
        }

        foreach(Collectible collectible in collectibleManager.collectibles)
        {
            collectibleLookup[collectible.linkedType] = collectible;
        }
    }

    private void OnValidate()
    {
        SetupDictionary();
    }

    public static Dictionary<CollectibleType, Collectible> CollectibleLookup
    {
        get
        {
            // The rebuild isn't awaited, so on this first call the getter can return the
            // still-empty dictionary.
            if (collectibleLookup == null)
            {
                SetupDictionary();
            }

            return collectibleLookup;
        }
    }
    /// <summary>
    /// While a creation is awaited, instance stays null, so the Instance getter can return null
    /// during that window.
    /// </summary>
    public static async void EnsureExistence()
    {
        if (instance != null || isCreating)
        {
            return;
        }

        var collectibleManager = FindObjectOfType<CollectibleManager>();
        if (collectibleManager == null)
        {
            isCreating = true;
            try
            {
                collectibleManager = await ManagerManager.CreateManager<CollectibleManager>();
            }
            finally
            {
                // Runs even if creation throws, so a later call can try again.
                isCreating = false;
            }
        }

        instance = collectibleManager;
        instance.Initialize();
    }

    /// <summary>
    /// Resets every flag to false, moves the object under the persistent root and rebuilds the
    /// lookup from this manager's own array; ClearState reuses it for the same reset.
    /// </summary>
    private void Initialize()
    {
        collected = new bool[Enum.GetValues(typeof(CollectibleType)).Length];
        transform.parent = ManagerRoot.PersistentRoot;

        collectibleLookup = new Dictionary<CollectibleType, Collectible>();
        foreach(Collectible collectible in collectibles)
        {
            collectibleLookup[collectible.linkedType] = collectible;
        }
    }

    private void Start()
    {
        // A scene-placed manager becomes the singleton if none exists; a second one warns and
        // destroys itself.
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple Collectible Managers in scene.");
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        if (stateLoaded && !progressConsistencyCheckCompleted)
        {
            VerifyCollectibles();
        }
    }

	private void VerifyCollectibles()
	{
        // Marked done before scanning, so an early return on the first missing collectible still
        // ends the check for good.
        progressConsistencyCheckCompleted = true;
        foreach(var hasCollectible in collected)
        {
            if (!hasCollectible)
            {
                return;
            }
        }

        // Progress is set to the achievement's full step count only when it exists and isn't yet
        // achieved.
        var collectAll = Achievement.Get(183833600);
        if(collectAll != null && !collectAll.IsAchieved)
		{
            AchievementManager.Instance.SetProgress(collectAll.ID, collectAll.progressSteps);
        }
	}

	public static event Action<Collectible, bool> OnCollectiblesChanged
    {
        // Adding a handler goes through Instance and so may create the manager; removing one is
        // skipped when no instance exists, so unsubscribing never triggers creation.
        add => Instance.onCollectiblesChanged.Subscribe(value);
        remove
        {
            if (instance != null)
            {
                Instance.onCollectiblesChanged.Unsubscribe(value);
            }
        }
    }

    public static Collectible GetCollectible(CollectibleType colType) => CollectibleLookup[colType];
    public static bool HasCollectible(CollectibleType colType) => Instance.HasCollectibleInternal(colType);
    public static bool AddCollectible(CollectibleType colType) => Instance.AddCollectibleInternal(colType);
    public static void GetState(IWriter writer) => Instance.GetStateInternal(writer);
    public static void SetState(IReader reader) => Instance.SetStateInternal(reader);

    /// <summary>
    /// Returns false for an out-of-range or already owned type, so the event and analytics fire
    /// once per type. E.g. flags [true,false,false] and adding type 1 gives a count of 2 in the
    /// event.
    /// </summary>
    private bool AddCollectibleInternal(CollectibleType colType)
    {
        var index = (int)colType;
        if (index < 0 || index >= collected.Length || collected[index])
        {
            return false;
        }

        collected[index] = true;
        onCollectiblesChanged.Invoke(GetCollectible(colType), true);

        var count = 0; //dont use linq, causes boxing
        foreach (bool hasCollectible in collected)
        {
            if (hasCollectible)
            {
                count++;
            }
        }

        AnalyticsManager.SendEvent(Analytic.Remembrane, ("name", colType.ToString()), ("total progress", count));

        return true;
    }

    private bool HasCollectibleInternal(CollectibleType colType) => HasCollectibleInternal((int)colType);
    private bool HasCollectibleInternal(int colType) => colType >= 0 && colType < collected.Length && collected[colType];

    private void SetStateInternal(IReader reader)
    {
        // Reads into the existing array, whose length Initialize set from the enum's value count.
        reader.Read(collected);
        stateLoaded = true;
    }

    private void GetStateInternal(IWriter writer) => writer.Write(collected);

    public void ClearState()
    {
        Initialize();
    }

	/// <summary>
	/// Copies each LocalizationID into its Localization field by way of its string form.
	/// </summary>
	public void MigrateLocalization()
	{
        foreach (Collectible collectible in collectibles)
        {
            collectible.LOCALIZATION_description = (Localization)collectible.description.ToString();
            collectible.LOCALIZATION_title = (Localization)collectible.title.ToString();
        }
    }
}
