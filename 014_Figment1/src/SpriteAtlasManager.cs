/*
 * Answers Unity's late-binding sprite atlas requests. It looks up the requested tag in a
 * name-to-bundle table and loads the atlas asynchronously from that bundle. The loaded atlas is
 * passed back through the callback Unity supplies.
 */
using ZaldeLix.Assets;
using ZaldeLix.State;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.U2D;

/// <summary>
/// A version of <see cref="UnityEngine.U2D.SpriteAtlasManager"/> that automatically handles
/// mapping sprite atlases.
/// </summary>
public class SpriteAtlasManager : MonoBehaviour
{
    public BundleMapping[] bundleMappings;
    public string[] atlasNames;
    private Dictionary<string, BundleMapping> lookup;

    public Dictionary<string, BundleMapping> Lookup
    {
        get
        {
            if (lookup == null)
            {
                lookup = new Dictionary<string, BundleMapping>();
                for (int i = 0; i < bundleMappings.Length; i++)
                {
                    // Pairs names and mappings by index. atlasNames needs at least as many entries
                    // as bundleMappings, and a repeated name keeps the later mapping.
                    lookup[atlasNames[i]] = bundleMappings[i];
                }
            }
            return lookup;
        }
    }

    private void Awake()
    {
        UnityEngine.U2D.SpriteAtlasManager.atlasRequested += RequestAtlas;
    }

    private async void RequestAtlas(string tag, Action<SpriteAtlas> callback)
    {
        // For an unknown tag, the callback is never called.
        if (Lookup.TryGetValue(tag, out BundleMapping mapping))
        {
            callback(await mapping.LoadAssetByPath<SpriteAtlas>(tag));
        }
    }
}
