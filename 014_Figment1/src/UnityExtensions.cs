/*
 * Extension helpers for MonoBehaviour logging, hierarchy searches and delayed particle playback.
 * The logging overloads pass the sender on to Log. Child and ancestor searches walk the Transform
 * hierarchy, and the MonoBehaviour lookups can take a caller's list so repeated searches reuse one
 * buffer. PlayNextFrame starts a coroutine on a given behaviour that waits for the end of the
 * frame before playing.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Utility;
using UnityEngine;

public static class UnityExtensions
{
    public static void Debug(this MonoBehaviour sender, object message)
    {
        Log.Debug(sender, message);
    }

    public static void Debug(this MonoBehaviour sender, string format, params object[] args)
    {
        Log.Debug(sender, format, args);
    }

    public static void Warning(this MonoBehaviour sender, string format, params object[] args)
    {
        Log.Warning(sender, format, args);
    }

    public static void Error(this MonoBehaviour sender, string format, params object[] args)
    {
        Log.Error(sender, format, args);
    }

    /// <summary>
    /// Lazy: nothing runs until enumeration starts, and childCount is read once at that point.
    /// </summary>
    public static IEnumerable<Transform> GetChildren(this Component component)
    {
        var parent = component.transform;
        var childCount = parent.childCount;

        for (var i = 0; i < childCount; ++i)
        {
            var child = parent.GetChild(i);
            if (child != null)
            {
                yield return child;
            }
        }
    }

    public static Transform[] GetChildrenArray(this Component component)
    {
        var parent = component.transform;
        var childCount = parent.childCount;
        var children = new Transform[childCount];

        for (var i = 0; i < childCount; ++i)
        {
            var child = parent.GetChild(i);
            children[i] = child;
        }

        return children;
    }

    /// <summary>
    /// Because T only needs to be a class, it can be an interface: all MonoBehaviours on the object
    /// are fetched and the first assignable to T, in GetComponents order, is returned, or null.
    /// </summary>
    public static T GetMonoBehaviour<T>(this Component component, List<MonoBehaviour> bufferList = null)
        where T : class
    {
        if (bufferList == null)
        {
            bufferList = new List<MonoBehaviour>();   
        }
        else
        {
            // A passed buffer is cleared, so its earlier contents are lost.
            bufferList.Clear();
        }

        component.GetComponents(bufferList);

        for (int i = 0; i < bufferList.Count; i++)
        {
            if (bufferList[i] is T o)
            {
                return o;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the component's own object first, then each parent up to the root; null if none has a
    /// T.
    /// </summary>
    public static T GetComponentInAncestor<T>(this Component component)
        where T : Component
    {
        var parent = component.transform;

        while (true)
        {
            var c = parent.GetComponent<T>();
            if (c != null)
            {
                return c;
            }

            var newParent = parent.parent;

            if (newParent == null)
            {
                break;
            }

            parent = newParent;
        }

        return null;
    }

    public static T GetMonoBehaviourInAncestor<T>(this Component component, List<MonoBehaviour> bufferList = null)
        where T : class
    {
        // One buffer is made here and handed to every level, where GetMonoBehaviour clears and
        // refills it.
        if (bufferList == null)
        {
            bufferList = new List<MonoBehaviour>();
        }
        
        var parent = component.transform;

        while (true)
        {
            var c = parent.GetMonoBehaviour<T>(bufferList);
            if (c != null)
            {
                return c;
            }

            var newParent = parent.parent;

            if (newParent == null)
            {
                break;
            }

            parent = newParent;
        }

        return null;
    }

    public static Transform FindChildWithName(this Component component, string name)
    {
        return component.FindChildWithName(name, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Breadth-first search below the component; its own transform is never matched, and the
    /// shallowest match wins, earlier siblings first.
    /// </summary>
    public static Transform FindChildWithName(this Component component, string name, StringComparison comparison)
    {
        var queue = new Queue<Transform>();
        queue.Enqueue(component.transform);

        while (queue.Count > 0)
        {
            foreach (var child in queue.Dequeue().GetChildren())
            {
                if (String.Equals(name, child.name, comparison))
                {
                    return child;
                }
                
                queue.Enqueue(child);
            }
        }

        return null;
    }

    public static void PlayNextFrame(this ParticleSystem particleSystem, MonoBehaviour source)
    {
        source.StartCoroutine(PlayNextFrame(particleSystem));
    }

    /// <summary>
    /// Waits for WaitForEndOfFrame, so playback starts once the current frame has finished
    /// rendering.
    /// </summary>
    private static System.Collections.Generic.IEnumerator<YieldInstruction> PlayNextFrame(ParticleSystem particleSystem)
    {
        yield return waitForEndOfFrame;
        ParticleSystemHelper.PlayNonAlloc(particleSystem, true);
    }

    /// <summary>
    /// One cached instance shared by every PlayNextFrame coroutine, avoiding an allocation per
    /// call.
    /// </summary>
    private static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();
}
