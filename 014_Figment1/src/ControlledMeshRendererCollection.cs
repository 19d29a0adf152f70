using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a collection of controlled mesh renderers that can handle visibility and
/// culling. Could be used for animated decorative objects, hair, clothes, etc.
/// </summary>
public sealed class ControlledMeshRendererCollection
{
    /// <summary>
    /// Shared by every Create call, so Create is not reentrant; it is cleared after use so no
    /// renderer references linger between calls.
    /// </summary>
    private static readonly List<MeshRenderer> RENDERER_BUFFER = new List<MeshRenderer>();
    
    private SafeAction<ControlledMeshRendererCollection, bool> onVisibilityChanged = new SafeAction<ControlledMeshRendererCollection, bool>();

    private ControlledMeshRenderer[] controlledMeshRenderers;
    private int visibleCount;

    /// <summary>
    /// Occurs when the visibility of mesh renderer has changed.
    /// </summary>
    public event Action<ControlledMeshRendererCollection, bool> OnVisibilityChanged {
        add { onVisibilityChanged.Subscribe(value); }
        remove { onVisibilityChanged.Unsubscribe(value); }
    }

    /// <summary>
    /// Returns true if at least one of the meshes in the collection is visible.
    /// </summary>
    public bool IsVisible => visibleCount > 0;

    /// <summary>
    /// Use Create static method to control active count.
    /// </summary>
    private ControlledMeshRendererCollection(ControlledMeshRenderer[] controlledMeshRenderers)
    {
        this.controlledMeshRenderers = controlledMeshRenderers;
        // The count is seeded from the current state before subscribing, so later events only
        // adjust it by one in either direction.
        visibleCount = GetVisibleCount(controlledMeshRenderers);
        SubScribeToControlledRenderers(controlledMeshRenderers);
    }

    private int GetVisibleCount(ControlledMeshRenderer[] controlledMeshRenderers)
    {
        int activeCount = 0;
        for (int i = 0; i < controlledMeshRenderers.Length; i++) {
            ControlledMeshRenderer controlledMeshRenderer = controlledMeshRenderers[i];
            if (controlledMeshRenderer != null && controlledMeshRenderer.IsVisible)
                activeCount++;
        }

        return activeCount;
    }

    private void SubScribeToControlledRenderers(ControlledMeshRenderer[] controlledMeshRenderers)
    {
        for (int i = 0; i < controlledMeshRenderers.Length; i++) {
            ControlledMeshRenderer controlledMeshRenderer = controlledMeshRenderers[i];
            if (controlledMeshRenderer != null)
                controlledMeshRenderer.OnVisibilityChanged += HandleVisibilityChanged;
        }
    }

    /// <summary>
    /// Assumes each child raises only real transitions; a repeated true or false event would drift
    /// the count away from the actual number of visible renderers.
    /// </summary>
    private void HandleVisibilityChanged(Renderer renderer, bool isVisible)
    {
        var prevIsVisible = IsVisible;
        visibleCount += isVisible ? 1 : -1;
        // The event fires only when the collection crosses between zero and one or more visible
        // renderers, not on every child change.
        if (IsVisible != prevIsVisible)
            onVisibilityChanged.Invoke(this, IsVisible);
    }

    /// <summary>
    /// Creates a collection of controlled mesh renderers that belong to its child.
    /// </summary>
    public static ControlledMeshRendererCollection Create(Transform transform)
    {
        // GetComponentsInChildren fills the list and also includes renderers on this transform
        // itself.
        transform.GetComponentsInChildren(RENDERER_BUFFER);
        ControlledMeshRenderer[] controlledMeshRenderers;
        if (RENDERER_BUFFER.Count > 0) {
            controlledMeshRenderers = new ControlledMeshRenderer[RENDERER_BUFFER.Count];
            for (int i = 0; i < controlledMeshRenderers.Length; i++) {
                controlledMeshRenderers[i] = ControlledMeshRenderer.GetOrAdd(RENDERER_BUFFER[i]);
            }
            RENDERER_BUFFER.Clear();
        } else {
            // With no renderers the collection is empty and IsVisible stays false for its whole
            // life.
            controlledMeshRenderers = new ControlledMeshRenderer[0];
        }

        return new ControlledMeshRendererCollection(controlledMeshRenderers);
    }
}
