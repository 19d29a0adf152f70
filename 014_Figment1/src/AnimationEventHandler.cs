using System;
using UnityEngine;

public sealed class AnimationEventHandler : MonoBehaviour
{
    /// <summary>
    /// A multicast delegate; Subscribe only adds handlers and nothing removes them.
    /// </summary>
    private Action<AnimationEvent> AnimationEventCallback;

    /// <summary>
    /// Entry point for animation events, which call the method by name.
    /// </summary>
    public void NewEvent(AnimationEvent animationEvent)
    {
        HandleAnimationEvent(animationEvent);
    }

    /// <summary>
    /// Invokes this handler instance's callback if it is subscribed.
    /// </summary>
    /// <param name="animationEvent">Parameters of the animation event.</param>
    public void HandleAnimationEvent(AnimationEvent animationEvent)
    {
        if (AnimationEventCallback != null)
        {
            AnimationEventCallback(animationEvent);
        }
    }

    /// <summary>
    /// Subscribes to an animation event handler on or in any of the transform's children.
    /// </summary>
    /// <param name="transform">Transform containing the animation event handler.</param>
    /// <param name="handler">Callback for the animation event.</param>
    /// <param name="sender">The caller from which the subscription request was issued.</param>
    public static void Subscribe(Transform transform, Action<AnimationEvent> handler, MonoBehaviour sender)
    {
        // Only the first handler found on the transform or its children is used; when none is
        // found, the sender logs an error and nothing is subscribed.
        AnimationEventHandler animationEventHandler = transform.GetComponentInChildren<AnimationEventHandler>();
        if (animationEventHandler != null)
        {
            animationEventHandler.AnimationEventCallback += handler;
        }
        else
        {
            sender.Error("AnimationEventHandler not found on {0}", transform.name);
        }
    }
}
