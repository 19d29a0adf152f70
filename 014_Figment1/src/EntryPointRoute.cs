using System;
using ZaldeLix.Assets;
using ZaldeLix.Utility;

/// <summary>
/// A route between two entry points, compared by the scenes they belong to rather than by the entry
/// points themselves.
/// </summary>
[Serializable]
public struct EntryPointRoute
{
    public SceneEntryPoint from;
    public SceneEntryPoint to;

    public SceneMapping From
    {
        get { return SceneManager.GetSceneMapping(from); }
    }

    public SceneMapping To
    {
        get { return SceneManager.GetSceneMapping(to); }
    }

    public SceneIdentifier FromScene
    {
        get { return SceneManager.GetScene(from); }
    }

    public SceneIdentifier ToScene
    {
        get { return SceneManager.GetScene(to); }
    }

    public bool IsRoute(SceneMapping from, SceneMapping to)
    {
        // Null mappings resolve to BrivonoSplash here, so two null mappings match a route whose
        // ends are both BrivonoSplash.
        return IsRoute(from.ToSceneIdentifier(), to.ToSceneIdentifier());
    }

    public bool IsRoute(SceneIdentifier from, SceneIdentifier to)
    {
        // both FromScene and ToScene must match either from or to, so the route is valid in both directions
        bool acceptFrom = FromScene == from || FromScene == to;
        bool acceptTo = ToScene == from || ToScene == to;
        return acceptFrom && acceptTo;
    }
}
