/*
 * Relays a MeshRenderer's became-visible and became-invisible messages to subscribers through a
 * SafeAction-backed event. GetOrAdd returns null for a null renderer. Otherwise it returns the
 * instance on that renderer's object that already points at that renderer, or adds a new one and
 * links it.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class ControlledMeshRenderer : MonoBehaviour
{
#region Variables
    /// <summary>
    /// Scratch list reused by every GetOrAdd call, so lookups don't allocate a new list.
    /// </summary>
    private static readonly List<ControlledMeshRenderer> CONTROLLED_RENDERER_BUFFER = new List<ControlledMeshRenderer>();

    [Tooltip("The Mesh Renderer to control")]
    public MeshRenderer meshRenderer;

#region Callbacks
    public bool IsVisible => meshRenderer.isVisible;

    private SafeAction<Renderer, bool> onVisibilityChanged = new SafeAction<Renderer, bool>();
    public event Action<Renderer, bool> OnVisibilityChanged {
        add { this.onVisibilityChanged.Subscribe(value); }
        remove { this.onVisibilityChanged.Unsubscribe(value); }
    }
#endregion
#endregion
#region Unity Methods
    private void Reset()
    {
        this.meshRenderer = this.GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Unity sends these messages when cameras start or stop rendering this object's renderer.
    /// </summary>
    private void OnBecameInvisible()
    {
        this.onVisibilityChanged.Invoke(this.meshRenderer, false);
    }

    private void OnBecameVisible()
    {
        this.onVisibilityChanged.Invoke(this.meshRenderer, true);
    }
#endregion

#region functions
    public static ControlledMeshRenderer GetOrAdd(MeshRenderer meshRenderer)
    {
        if (meshRenderer == null)
        {
            return null;
        }
        else
        {
            // GetComponents clears the list and refills it with every ControlledMeshRenderer on
            // this GameObject.
            meshRenderer.GetComponents(CONTROLLED_RENDERER_BUFFER);

            if (CONTROLLED_RENDERER_BUFFER.Count > 0)
            {
                for(int i = 0; i < CONTROLLED_RENDERER_BUFFER.Count; i++)
                {
                    // Matches by reference, so an instance linked to a different renderer is
                    // skipped.
                    if (CONTROLLED_RENDERER_BUFFER[i].meshRenderer == meshRenderer)
                    {
                        return CONTROLLED_RENDERER_BUFFER[i];
                    }
                }
                CONTROLLED_RENDERER_BUFFER.Clear();
            }
            
            var controlledRenderer = meshRenderer.gameObject.AddComponent<ControlledMeshRenderer>();
            // The link is set only after AddComponent returns, so the new component has no
            // meshRenderer before this line.
            controlledRenderer.meshRenderer = meshRenderer;
            return controlledRenderer;
        }
    }
#endregion
}
