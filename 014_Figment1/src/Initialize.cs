/*
 * On Awake, makes sure the scene, screen-fade and persistent-UI managers exist, warms the
 * application up, then logs the revision, version name and scripting define symbols.
 */
using ZaldeLix.Versioning;
using UnityEngine;

/// <summary>
/// Initializes some important components and start up the game properly.
/// </summary>
public sealed class Initialize : MonoBehaviour
{
    void Awake()
    {
        Initialization();

        WarmUp();

        Debug.Log("Starting Figment...");
        // The null-conditional chain yields null when no revision data exists, and string
        // concatenation turns that into an empty value instead of throwing.
        Debug.Log("REVISION: " + Version.RepositoryRevision?.Revision?.ShortIdentifier);
        Debug.Log("VERSION: " + Version.VersionName);
        Debug.Log("DEFINES: " + Version.ScriptingDefineSymbols);
    }

    static void Initialization()
    {
    }

    static void WarmUp()
    {
        SceneManager.EnsureExistence();
        ScreenFadeManager.EnsureExistence();
        PersistentUIManager.EnsureExistence();
        Warmer.WarmApplication();
    }
}
