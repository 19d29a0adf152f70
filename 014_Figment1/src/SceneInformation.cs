/*
 * Describes a scene location as a scene, an entry point and a world, stored as raw enum fields and
 * exposed as nullable properties that turn sentinel values into null. Comparisons use those
 * properties, so unset parts never count as a partial match but do count as equal.
 */
using ZaldeLix.Assets;
using System;
using UnityEngine;

[Serializable]
public struct SceneInformation : IEquatable<SceneInformation>
{
    public SceneEntryPoint _entryPoint;
    public SceneIdentifier _scene;
    public World _world;

    /// <summary>
    /// 0 (unset), any value below it and Splash are all treated as no entry point.
    /// </summary>
    public SceneEntryPoint? entryPoint
    {
        get
        {
            if (_entryPoint <= 0 || _entryPoint == SceneEntryPoint.Splash)
                return null;

            return _entryPoint;
        }
    }
    public SceneIdentifier? scene
    {
        get
        {
            if (_scene == SceneIdentifier.None)
                return null;

            return _scene;
        }
    }
    public World? world
    {
        get
        {
            if (_world == World.None)
                return null;

            return _world;
        }
    }

    /// <summary>
    /// Returns false if either side is unset, so two None worlds are not a match.
    /// </summary>
    public bool Contains(World? other)
    {
        if (!other.HasValue)
            return false;

        if (!world.HasValue)
            return false;

        return other == world;
    }

    public bool Contains(SceneIdentifier? other)
    {
        if (!other.HasValue)
            return false;

        if (!scene.HasValue)
            return false;

        return other == scene;
    }

    public bool Contains(SceneEntryPoint? other)
    {
        if (!other.HasValue)
            return false;

        if (!entryPoint.HasValue)
            return false;

        return other == entryPoint;
    }

    /// <summary>
    /// True if any single part matches, such as the same world with different scenes.
    /// </summary>
    public bool HasSimilarities(SceneInformation other) => Contains(other.world) || Contains(other.scene) || Contains(other.entryPoint);

    /// <summary>
    /// Compares the nullable views, so an _entryPoint of 0 equals Splash, and two None scenes are
    /// equal.
    /// </summary>
    public bool Equals(SceneInformation other) =>
        world == other.world &&
        scene == other.scene &&
        entryPoint == other.entryPoint;

    public bool SameScene(SceneInformation other) => scene == other.scene;

    public SceneInformation(SceneMapping sceneMapping)
    {
        _scene = sceneMapping.ToSceneIdentifier();
        _entryPoint = sceneMapping.ToEntrypoint();
        _world = sceneMapping.ToWorld();
    }

    /// <summary>
    /// Splash makes entryPoint null and World.None makes world null, so only scene is set.
    /// </summary>
    public SceneInformation(SceneIdentifier scene)
    {
        _scene = scene;
        _entryPoint = SceneEntryPoint.Splash;
        _world = World.None;
    }

    public SceneInformation(SceneIdentifier scene, SceneEntryPoint entryPoint, World world)
    {
        _scene = scene;
        _entryPoint = entryPoint;
        _world = world;
    }
}
