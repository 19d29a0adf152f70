/*
 * Reads launch arguments and changes the scene loader's pending load settings.
 * "-newgameloadscreen" turns on the load screen. The value after "-load" is matched first against
 * scene entry point names and then against scene identifiers. The settings are applied in Start
 * and again on each later re-enable.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;

public sealed class CommandLineArgsToScene : MonoBehaviour
{
    private bool initialized = false;
    public SceneLoaderPingable sceneLoader;

    private void OnEnable()
    {
        // OnEnable runs before Start when the object is first enabled, so this flag leaves that
        // first pass to Start and repeats it only on later re-enables.
        if (initialized) {
            SetArgs();
        }
    }

    private void Start()
    {
        initialized = true;
        SetArgs();
    }

    private void SetArgs()
    {
        if (CommandLineArgumentUtility.ContainsArgument("-newgameloadscreen")) {
            SetUseLoadScreen(true);
        }

        string loadArg;
        if (CommandLineArgumentUtility.TryGetValueAfterArgument("-load", out loadArg)) {
            SetScene(loadArg);
        }
    }

    private bool IsArg(string arg, string correctName)
    {
        // True if arg ignoring case is the same as our expected condition
        return correctName.Equals(arg, StringComparison.OrdinalIgnoreCase);
    }

    private void SetScene(string arg)
    {
        // Entry points are tried first, so a name that parses in both enums selects the entry
        // point. If neither parses, the loader settings stay as they were.
        SceneEntryPoint? entryPoint = StringToScene<SceneEntryPoint>(arg);
        if (entryPoint != null) {
            SetEntryPoint(entryPoint.Value);
            return;
        }

        SceneIdentifier? sceneIdent = StringToScene<SceneIdentifier>(arg);
        if (sceneIdent != null) {
            SetScene(sceneIdent.Value);
            return;
        }
    }

    private void SetUseLoadScreen(bool value)
    {
        sceneLoader.sceneLoad.useLoadScreen = value;
    }

    private void SetEntryPoint(SceneEntryPoint entryPoint)
    {
        sceneLoader.sceneLoad.mode = SplashScreenSceneLoad.SplashScreenSceneLoadMode.EntryPoint;
        sceneLoader.sceneLoad.entryPoint = entryPoint;
    }

    private void SetScene(SceneIdentifier scene)
    {
        sceneLoader.sceneLoad.mode = SplashScreenSceneLoad.SplashScreenSceneLoadMode.Scene;
        sceneLoader.sceneLoad.scene = scene;
    }

    private T? StringToScene<T>(string str) where T : struct
    {
        try {
            // Parsing ignores case. Any exception from Enum.Parse, such as for an unknown name,
            // becomes null. Enum.Parse also accepts numeric text, so "2" yields the enum value 2.
            return (T) Enum.Parse(typeof(T), str, true);
        }
        catch (Exception) {
            // This was not a valid enum name, return null
            return null;
        }
    }
}
