/*
 * Keeps one scene manager that collects activation senders, works out how many incoming signals
 * each receiver needs, and starts propagation only from senders that no other valid sender
 * targets. Senders and receivers register through static calls. Those calls go through Instance,
 * which finds or creates the manager on first use. Propagate sets isPropagating while the roots
 * run, so Dirty can mark each receiver once per pass; afterwards the dirty set is emptied and
 * OnPropagated subscribers are notified. Start waits for two end-of-frame points and then begins
 * the save manager's asynchronous load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;
using Utility = ZaldeLix.Utility;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Registers activation senders and receivers and propagates signals between them.
/// </summary>
public sealed class ActivatableManager : MonoBehaviour
{
    /// <summary>
    /// Set either by EnsureExistence or by Start; Unity's null check treats a destroyed manager as
    /// missing.
    /// </summary>
    private static ActivatableManager instance;

    /// <summary>
    /// Receivers already marked during the current pass; emptied at the end of every Propagate.
    /// </summary>
    private HashSet<ActivatableStateBehaviour> dirtySet;
    private LinkedList<ActivatableStateBehaviour> receivers;
    private LinkedList<IActivationNode> senders;

    private bool isPropagating;
    private bool hasPropagated;

    // External API

    /// <summary>
    /// Returns true if a Activatable Manager instance exists.
    /// </summary>
    public static bool IsManagerLoaded => instance != null;

    public static ActivatableManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <summary>
    /// Subscribing or unsubscribing goes through Instance, so it creates the manager if none exists
    /// yet.
    /// </summary>
    public static event Action OnPropagated
    {
        add => Instance.onPropagated.Subscribe(value);
        remove => Instance.onPropagated.Unsubscribe(value);
    }

    private SafeAction onPropagated = new SafeAction();

    /// <summary>
    /// Check if an Activatable Manager instance exists and create one if it doesn't.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance != null)
        {
            return;
        }

        // A manager already placed in the scene is reused before a new GameObject is built;
        // Initialize then runs at once, so Start later finds instance equal to this and skips
        // initializing again.
        ActivatableManager component = FindObjectOfType<ActivatableManager>();

        if (component == null)
        {
            GameObject gameObject = new GameObject("ActivatableManager", typeof(ActivatableManager));
            component = gameObject.GetComponent<ActivatableManager>();
        }

        instance = component;
        component.Initialize();
    }

    private void Awake()
    {
        // Keeps any existing instance, since other objects may subscribe before this Awake runs.
        if (onPropagated == null)
        {
            onPropagated = new SafeAction();
        }
    }

    /// <summary>
    /// Initialize singleton when it is created. 
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            this.Warning("Multiple Activatable Managers in scene.");
            // Only the duplicate component is destroyed, not its GameObject, and the coroutine
            // ends so no second load is started.
            Destroy(this);
            yield break;
        }

        // Wait two frames for activatables to finish Start functions.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        SaveManager.Instance.LoadAsync();
    }

    public static void RegisterReceiver(ActivatableStateBehaviour receiver)
    {
        // Receivers without a valid identifier are logged and never added to the receiver list.
        if (receiver.HasValidID())
        {
            Instance.InternalRegisterReceiver(receiver);
            return;
        }

        receiver.Error("{0} attempted to register reciever with invalid id {1}", receiver.name, receiver.Identifier);
    }

    public static void RegisterSender(IActivationNode sender)
    {
        ErrorLessStateBehaviour errorLessStateBehaviour = sender as ErrorLessStateBehaviour;

        // Senders that are not ErrorLessStateBehaviour are accepted as they are; identified ones
        // need a valid id and must not ignore their identifier.
        if (errorLessStateBehaviour == null
            || (errorLessStateBehaviour.HasValidID() && !errorLessStateBehaviour.IgnoreIdentifier()))
        {
            Instance.InternalRegisterActivationSender(sender);
            return;
        }

        if (errorLessStateBehaviour != null && !errorLessStateBehaviour.HasValidID())
        {
            errorLessStateBehaviour.Error(
                "{0} attempted to register sender with invalid id {1}",
                errorLessStateBehaviour.name,
                errorLessStateBehaviour.Identifier);
        }
    }

    public static bool IsPropagating => Instance.isPropagating;

    public static bool HasPropagated => Instance.hasPropagated;

    // Internal Methods

    private void Initialize()
    {
        dirtySet = new HashSet<ActivatableStateBehaviour>();
        receivers = new LinkedList<ActivatableStateBehaviour>();
        senders = new LinkedList<IActivationNode>();

        isPropagating = false;
        hasPropagated = false;

        transform.parent = ManagerRoot.SceneRoot;
    }

    private void InternalRegisterReceiver(ActivatableStateBehaviour receiver)
    {
        receivers.AddLast(receiver);
    }

    private void InternalRegisterActivationSender(IActivationNode sender)
    {
        senders.AddLast(sender);
    }

    // Propagation

    public void Propagate()
    {
        // Delegate propagation to the senders.
        HashSet<IActivationNode> nodes = new HashSet<IActivationNode>(senders);
        // nodes starts as every sender, and each sender that another valid sender targets is
        // removed below, leaving only roots. Example: A targets B and B targets C, all valid
        // ActivatableStateBehaviour nodes, so nodes ends as {A} and B and C each get a count of 1.
        Dictionary<ActivatableStateBehaviour, int> signalCounts = new Dictionary<ActivatableStateBehaviour, int>();

        foreach (IActivationNode sender in senders)
        {
            if (!ValidateNode(sender))
            {
                continue;
            }

            // Distinct keeps one sender from counting the same receiver twice; self-links, invalid
            // nodes and receivers that are not ActivatableStateBehaviour are neither removed from
            // the roots nor counted.
            foreach (IActivationNode receiver in sender.Receivers.Distinct())
            {
                if (!ValidateNode(receiver) || receiver == sender || !(receiver is ActivatableStateBehaviour))
                {
                    continue;
                }

                nodes.Remove(receiver);

                // The second null check uses Unity's equality, so a destroyed receiver is not
                // counted.
                if (receiver is ActivatableStateBehaviour activatableState && activatableState != null)
                {
                    Increment(signalCounts, activatableState);
                }
            }
        }

        // Count number of signals required to invoke an activatable node.
        foreach (KeyValuePair<ActivatableStateBehaviour, int> pair in signalCounts)
        {
            // Only receivers reached at least once are written; a receiver that no valid sender
            // targets keeps its previous minimumSignalCount.
            pair.Key.minimumSignalCount = pair.Value;
        }

        // Begin propagation.
        isPropagating = true;

        // Roots run in HashSet enumeration order, which is not guaranteed to match registration
        // order.
        foreach (IActivationNode activationNode in nodes)
        {
            activationNode?.Propagate();
        }

        isPropagating = false;

        // Flush the dirty set and notify listeners.
        dirtySet.Clear();
        // Only Initialize sets this back to false.
        hasPropagated = true;
        onPropagated.Invoke();
    }

    private bool ValidateNode(IActivationNode node)
    {
        // Null nodes fail; PingableStateBehaviour is tested before ActivatableStateBehaviour, and
        // any other node type passes.
        if (node == null)
        {
            return false;
        }

        if (node is PingableStateBehaviour pingable && pingable != null)
        {
            return pingable.CanBeInvoked;
        }

        ActivatableStateBehaviour activatableStateBehaviour = node as ActivatableStateBehaviour;
        return activatableStateBehaviour == null || activatableStateBehaviour.CanBeInvoked;
    }

    private static void Increment(Dictionary<ActivatableStateBehaviour, int> dictionary, ActivatableStateBehaviour activatable)
    {
        if (!dictionary.ContainsKey(activatable)) dictionary.Add(activatable, 0);
        dictionary[activatable]++;
    }

    public bool Dirty(ActivatableStateBehaviour activatableStateBehaviour)
    {
        // Returns true only during a pass and only the first time a receiver is added in that
        // pass; outside Propagate it returns false without touching the set. Example: two calls
        // for the same receiver in one pass return true, then false.
        return IsPropagating && dirtySet.Add(activatableStateBehaviour);
    }
}
