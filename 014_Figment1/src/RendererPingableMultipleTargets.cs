/*
 * Shows or hides the renderers under a list of target renderers, together with their blob shadows,
 * in response to pings. Awake resolves the targets into a renderer array and a blob shadow creator
 * array, then applies the editor-set active value at once. SetRenderersEnabled sets every cached
 * renderer and shadow to one value and records it. A None ping toggles, a Bool ping sets, and the
 * saved state is that one bool.
 */
using System.Collections.Generic;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Identifiable;

public sealed class RendererPingableMultipleTargets : PingableStateBehaviour {
    
    [Tooltip("Meshes to switch on and of, if zero based defaults targets to this renderer")]
    public Renderer[] targets;
    [Tooltip("If True, includes children of the gameobject when searching for renderers to be affected. If false, only the current gameobject is searched.")]
    public bool searchChildren;

    [Tooltip("If True, searches the ancestor hierarchy for Blob Shadow Creators and toggles these on and off at the same time as the renderers. If False, blob shadows are unaffected.")]
    public bool includeBlobShadows = true;

    [Tooltip("If True, the renderers are visible from the start. If False, they are not.")]
    public bool active;
    
    private Renderer[] renderers;
    private BlobShadowCreator[] blobshadowCreators;

    private void Awake()
    {
        // An empty targets list falls back to this object's own Renderer as a single entry, which
        // is null if the object has none.
        if (targets.Length == 0)
        {
            targets = new Renderer[1];
            targets[0] = GetComponent<Renderer>();
        }

        if (searchChildren)
        {
            List<Renderer> renderersTemp = new List<Renderer>();
            // GetComponentsInChildren includes each target itself, so a target appears alongside
            // its descendants. Nested targets make entries repeat.
            foreach (Renderer t in targets)
            {
                foreach (Renderer a in t.GetComponentsInChildren<Renderer>())
                {
                    renderersTemp.Add(a);
                }    
            }

            List<BlobShadowCreator> blobshadowCreatorsTemp = new List<BlobShadowCreator>();
            foreach (Renderer t in targets)
            {
                foreach (BlobShadowCreator a in t.GetComponentsInChildren<BlobShadowCreator>())
                {
                    blobshadowCreatorsTemp.Add(a);
                }
            }

            renderers = renderersTemp.ToArray();
            blobshadowCreators = blobshadowCreatorsTemp.ToArray();
        }
        else
        {
            // Without the child search, the renderer array is the targets array itself.
            renderers = targets;
            
            List<BlobShadowCreator> blobshadowCreatorsTemp = new List<BlobShadowCreator>();
            foreach (Renderer t in targets)
            {
                // Takes at most one creator per target, the first found in its subtree. It stores
                // null when there is none, and SetRenderersEnabled skips those entries.
                blobshadowCreatorsTemp.Add(t.GetComponentInChildren<BlobShadowCreator>());
            }
            blobshadowCreators = blobshadowCreatorsTemp.ToArray();
        }
        
        // Applied in Awake, so visibility matches active before any ping arrives.
        SetRenderersEnabled(active);
    }

    private void SetRenderersEnabled(bool enabled)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = enabled;
        }
        // Creators are collected whatever includeBlobShadows is set to. The flag only decides here
        // whether they change.
        if (includeBlobShadows)
        {
            for (int i = 0; i < blobshadowCreators.Length; i++)
            {
                if (blobshadowCreators[i] != null && blobshadowCreators[i].CurrentBlobShadow != null)
                {
                    blobshadowCreators[i].CurrentBlobShadow.Visible = enabled;

                }
            }
        }
        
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
                // Toggle: with active false, every renderer is shown and active becomes true.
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
