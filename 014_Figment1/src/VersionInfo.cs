using System;
using System.IO;
using ZaldeLix;
using UnityEngine;

/// <summary>
/// Class containing information about the version of the game.
/// </summary>
public static class VersionInfo
{
    /// <summary>
    /// Returns the name of the variant.
    /// </summary>
    public static string Name
    {
        // Falls back to UNKNOWN when the version file is missing or short.
        get { return name ?? UNKNOWN; }
    }

    private static string name;
    
    /// <summary>
    /// Returns the platform the game is running on.
    /// </summary>
    public static string Platform
    {
        get { return platform ?? UNKNOWN; }
    }

    private static string platform;

    /// <summary>
    /// Returns the version number.
    /// </summary>
    public static string Version
    {
        get { return version ?? UNKNOWN; }
    }

    private static string version;

    private const string UNKNOWN = "UNKNOWN";

    static VersionInfo()
    {
        if (!LoadVersion(out name, out platform, out version))
        {
            Debug.LogError("Unable to load version.");
        }
    }

    /// <summary>
    /// This hides object.ToString through a static method; it is not an override.
    /// </summary>
    public static string ToString()
    {
        return Name + '\n' + Platform + '\n' + Version;
    }

    /// <summary>
    /// Expects a TextAsset resource named Version with at least three lines: name, platform and
    /// version. Lines already read are kept even when a later one is missing.
    /// </summary>
    private static bool LoadVersion(out string name, out string platform, out string version)
    {
        name = null;
        platform = null;
        version = null;

        var versionFile = Resources.Load<TextAsset>("Version");

        if (versionFile == null)
        {
            return false;
        }

        using (var reader = new StringReader(versionFile.text))
        {
            name = reader.ReadLine();
            platform = reader.ReadLine();
            version = reader.ReadLine();
        }

        return name != null && platform != null && version != null;
    }
}
