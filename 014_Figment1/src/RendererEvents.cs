/*
 * Reports visibility changes for the Renderer components on this GameObject. The object counts as
 * visible while any of them is visible. Unity's became-visible and became-invisible callbacks
 * trigger a recheck, and the event fires only when the combined result differs from the last one
 * seen.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class RendererEvents : MonoBehaviour
{
    public event Action<bool> OnVisibleChanged
    {
        add => onVisibleChanged.Subscribe(value);
        remove => onVisibleChanged.Unsubscribe(value);
    }

    private SafeAction<bool> onVisibleChanged = new SafeAction<bool>();

    private Renderer[] renderers;

    private bool latestVisible;

    public bool IsVisible
    {
        get
        {
            foreach (Renderer r in Renderers)
            {
                if (r != null && r.isVisible)
                    return true;
            }
            return false;
        }
    }

    private Renderer[] Renderers
    {
        get
        {
            if (renderers == null) // null check breaks ?. syntax apparently
                renderers = GetComponents<Renderer>();
            return renderers;
        }
    }

    private void Awake()
    {
        // Storing a starting value means the first callback fires only if visibility really
        // changed.
        latestVisible = IsVisible;
    }

    private void OnBecameInvisible() { UpdateVisibility(); }

    private void OnBecameVisible() { UpdateVisibility(); }

    private void UpdateVisibility()
    {
        bool curr = IsVisible;
        // For example, with two renderers, if one turns invisible while the other is still
        // visible, IsVisible stays true and no event fires.
        if (latestVisible != curr)
        {
            onVisibleChanged.Invoke(curr);
            latestVisible = curr;
        }
    }
}
