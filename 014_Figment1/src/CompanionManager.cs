/*
 * Finds the object tagged Companion in the current scene and caches its navigation, talk and
 * player avoidance components for static access. Instance finds or creates the manager on first
 * use, which runs this lookup once. Warp forwards to navigation only when that component was
 * found.
 */
using ZaldeLix;
using UnityEngine;
using UnityEngine.AI;
using Utility = ZaldeLix.Utility;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Gives access to the companion's navigation, talk and player avoidance components.
/// </summary>
public sealed class CompanionManager : MonoBehaviour
{
    private const string COMPANION_TAG = "Companion";

    private static CompanionManager instance;

    private CompanionNavigation companionNavigation;

    private CompanionTalk companionTalk;

    private CompanionPlayerAvoidance playerAvoidance;

    public static CompanionManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public static CompanionTalk Talk => Instance.companionTalk;

    public static CompanionPlayerAvoidance PlayerAvoidance => Instance.playerAvoidance;

    public static void EnsureExistence()
    {
        if (instance != null)
        {
            return;
        }

        CompanionManager component = FindObjectOfType<CompanionManager>();

        if (component == null)
        {
            GameObject gameObject = new GameObject("CompanionManager", typeof(CompanionManager));
            component = gameObject.GetComponent<CompanionManager>();
        }

        instance = component;
        component.Initialize();
    }

    public static CompanionNavigation Navigation => Instance.companionNavigation;

    public static void Warp(Vector3? offset = null)
    {
        // Does nothing when no companion or navigation component was found.
        if (Navigation != null)
        {
            Navigation.Warp(offset);
        }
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
            // Only the duplicate component is destroyed, leaving its GameObject in place.
            Log.WarningNoContext("Multiple Companion Managers in scene.");
            Destroy(this);
        }
    }

    private void Initialize()
    {
        Register(GameObjectUtility.FindWithTagInCurrentScene(COMPANION_TAG));
        // Passing false keeps the local position, rotation and scale when moving under the scene
        // root, so world placement can change.
        transform.SetParent(ManagerRoot.SceneRoot, false);
    }

    private void Register(GameObject gameObject)
    {
        // Each component can still be null if the tagged object lacks it; only a missing object is
        // logged.
        if (gameObject != null)
        {
            companionNavigation = gameObject.GetComponent<CompanionNavigation>();
            companionTalk = gameObject.GetComponent<CompanionTalk>();
            playerAvoidance = gameObject.GetComponent<CompanionPlayerAvoidance>();
            return;
        }

        this.Error("Missing companion!");
    }
}
