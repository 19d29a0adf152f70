/*
 * Shows or hides renderers, and optionally blob shadows and projectors, in response to pings.
 * Awake caches the components once. SetRenderersEnabled then applies one visibility value to every
 * cached part and records it in active. A None ping toggles active, a Bool ping sets it, and the
 * saved state is that single bool. After a save loads, the stored active value is applied again
 * through SaveManager.OnPostLoad.
 */
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Identifiable;

public sealed class RendererPingable : PingableStateBehaviour {

    [Tooltip("If True, includes children of the gameobject when searching for renderers to be affected. If false, only the current gameobject is searched.")]
    public bool searchChildren;

    [Tooltip("If True, searches the ancestor hierarchy for Blob Shadow Creators and toggles these on and off at the same time as the renderers. If False, blob shadows are unaffected.")]
    public bool includeBlobShadows = true;

    [Tooltip("If True, searches the ancestor hierarchy for Projectors and toggles these on and off at the same time as the renderers. If False, projectors are unaffected.")]
    public bool includeProjectors;

    [Tooltip("If True, the renderers are visible from the start. If False, they are not.")]
    public bool active;

    private Renderer[] renderers;
    /// <summary>
    /// Left null when includeBlobShadows is off. SetRenderersEnabled checks the same flag before
    /// using it.
    /// </summary>
    private BlobShadowCreator[] blobshadowCreators;
    /// <summary>
    /// Left null when includeProjectors is off, and only read under the same flag.
    /// </summary>
    private Projector[] projectors;

    private void Awake()
    {
        // Both branches search blob shadow creators in this object and its children. Only
        // renderers and projectors follow searchChildren.
        if (searchChildren)
        {
            renderers = GetComponentsInChildren<Renderer>();
            if (includeBlobShadows)
            {
                blobshadowCreators = GetComponentsInChildren<BlobShadowCreator>();
            }
            if (includeProjectors)
            {
                projectors = GetComponentsInChildren<Projector>();
            }
        }
        else
        {
            renderers = GetComponents<Renderer>();
            if (includeBlobShadows)
            {
                blobshadowCreators = GetComponentsInChildren<BlobShadowCreator>();
            }
            if (includeProjectors)
            {
                projectors = GetComponents<Projector>();
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        // The handler is attached in Start, so only loads that finish after Start reapply active
        // through it.
        SaveManager.OnPostLoad += OnPostLoad;
    }
    
    public void OnPostLoad()
    {
        SetRenderersEnabled(active);
    }

    private void SetRenderersEnabled(bool enabled)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = enabled;
        }
        if (includeBlobShadows)
        {
            for (int i = 0; i < blobshadowCreators.Length; i++)
            {
                // A creator with no current shadow is skipped and gets no visibility value.
                if (blobshadowCreators[i].CurrentBlobShadow != null)
                {
                    blobshadowCreators[i].CurrentBlobShadow.Visible = enabled;
                }
            }
        }
        if (includeProjectors)
        {
            for (int i = 0; i < projectors.Length; i++)
            {
                // Null entries in the projector array are skipped.
                if (projectors[i] != null)
                {
                    projectors[i].enabled = enabled;
                }
            }
        }

        // Recorded last, so active holds the value just applied, which GetState writes and the
        // None toggle reads.
        active = enabled;
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(active);
    }
    
    public override void SetState(IReader reader)
    {
        SetRenderersEnabled(reader.ReadBoolean());
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;

            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // Toggle: with active true, every part is hidden and active becomes false.
                SetRenderersEnabled(!active);
                break;

            case PingParameterType.Bool:
                SetRenderersEnabled(parameter.boolParameter);
                break;
            
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
}
