/*
 * Converts a scene mapping's metadata into a world, a scene identifier or an entry point by
 * parsing the string stored under the "world", "scene" or "entrypoint" key as an enum name,
 * ignoring letter case. Each conversion has its own static dictionary, so a mapping's metadata is
 * parsed on the first call for it and later calls return the stored result. Entries are never
 * removed, so they last for the life of the process.
 */
using System.Collections.Generic;
using ZaldeLix.Assets;
using ZaldeLix.Identifiable;
using UnityEngine;

public static class SceneMappingExtensions
{
    /// <summary>
    /// Results per mapping, filled by the matching To method on its first call for that mapping and
    /// written again, with the same value, on every later call.
    /// </summary>
    private static Dictionary<SceneMapping, World> worldLookup = new Dictionary<SceneMapping, World>();
    private static Dictionary<SceneMapping, SceneIdentifier> sceneLookup = new Dictionary<SceneMapping, SceneIdentifier>();
    private static Dictionary<SceneMapping, SceneEntryPoint> entryPointLookup = new Dictionary<SceneMapping, SceneEntryPoint>();

    public const string WORLD = "world";
    public const string SCENE = "scene";
    public const string ENTRYPOINT = "entrypoint";

    public static World ToWorld(this SceneMapping sceneMapping)
    {
        World world = World.None;
        if (sceneMapping == null)
        {
            return world;
        }

        // On a miss TryGetValue writes default(World) into world, so a mapping without a "world"
        // key yields the enum's default value rather than the None assigned above.
        if (!worldLookup.TryGetValue(sceneMapping, out world))
        {
            if (sceneMapping.MetaData.HasKey(WORLD))
            {
                try
                {
                    // With ignoreCase true, a value that differs from an enum name only in letter
                    // case still matches; a name not in the enum throws and is caught below.
                    world = (World) System.Enum.Parse(typeof(World), sceneMapping.MetaData.GetValue<string>(WORLD), true);
                }
                catch (System.Exception)
                {
                    world = World.None;
                }
            }
        }

        // Stored even when parsing failed, so a bad value is not parsed again.
        worldLookup[sceneMapping] = world;
        return world;
    }

    /// <summary>
    /// Falls back to BrivonoSplash for a null mapping, a missing key or an unparsable value, so
    /// callers always get a usable scene.
    /// </summary>
    public static SceneIdentifier ToSceneIdentifier(this SceneMapping sceneMapping)
    {
        SceneIdentifier scene = SceneIdentifier.BrivonoSplash;
        if (sceneMapping == null)
        {
            return scene;
        }

        if (!sceneLookup.TryGetValue(sceneMapping, out scene))
        {
            if (sceneMapping.MetaData.HasKey(SCENE))
            {
                try
                {
                    scene = (SceneIdentifier)System.Enum.Parse(typeof(SceneIdentifier), sceneMapping.MetaData.GetValue<string>(SCENE), true);
                }
                catch (System.Exception)
                {
                    scene = SceneIdentifier.BrivonoSplash;
                }
            }
        }

        sceneLookup[sceneMapping] = scene;
        return scene;
    }

    /// <summary>
    /// Falls back to 0 (no entry point) when the mapping is null, has no "entrypoint" key or holds an
    /// unknown name.
    /// </summary>
    public static SceneEntryPoint ToEntrypoint(this SceneMapping sceneMapping)
    {
        SceneEntryPoint entryPoint = default(SceneEntryPoint);
        if (sceneMapping == null)
        {
            return entryPoint;
        }

        if (!entryPointLookup.TryGetValue(sceneMapping, out entryPoint))
        {
            if (sceneMapping.MetaData.HasKey(ENTRYPOINT))
            {
                try
                {
                    entryPoint = (SceneEntryPoint)System.Enum.Parse(typeof(SceneEntryPoint), sceneMapping.MetaData.GetValue<string>(ENTRYPOINT), true);
                }
                catch (System.Exception)
                {
                    entryPoint = default(SceneEntryPoint);
                }
            }
        }

        entryPointLookup[sceneMapping] = entryPoint;
        return entryPoint;
    }
}
