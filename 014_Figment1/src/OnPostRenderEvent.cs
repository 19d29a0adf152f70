using System;
using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
///     Invokes <see cref="OnPostRender" /> events.
/// </summary>
[ExecuteInEditMode]
public sealed class OnPostRenderEvent : MonoBehaviour
{
    /// <summary>
    ///     Invoked each time <see cref="OnPostRender" /> is executed.
    /// </summary>
    public event Action PostRender
    {
        add { postRender.Subscribe(value); }
        remove { postRender.Unsubscribe(value); }
    }

    /// <summary>
    /// Handlers go through SafeAction, so subscribing and unsubscribing use its rules.
    /// </summary>
    private SafeAction postRender = new SafeAction();

    private void OnPostRender()
    {
        postRender.Invoke();
    }
}
