/*
 * Keeps one scene-wide queue of timed activations and one of timed pings, and releases each item
 * when it is due. Enqueue either fires an item at once or adds it to its OrderedList. Update fires
 * from the front and stops at the first item that is not yet due, so the list order decides what
 * fires. Pings from a sender can be marked for removal, which happens after the next batch of due
 * pings. GetState and SetState save and restore both queues, skipping entries flagged
 * IsReceiverIgnore on write and keeping them on load.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.LegacyManagers;

public sealed class TriggerManager : ErrorLessStateBehaviour
{
    /// <summary>
    /// Pings collected by RemoveBySender. UpdatePings removes them from the queue after firing due
    /// pings, then clears this list.
    /// </summary>
    private List<PingableStateBehaviour.TimedPing> toRemove = new List<PingableStateBehaviour.TimedPing>();
    /// <summary>
    /// Set by EnsureExistence or Start. Instance creates the manager on first access if none is
    /// set.
    /// </summary>
    private static TriggerManager instance;
    private OrderedList<ActivatableStateBehaviour.TimedActivation> timedActivations;
    private OrderedList<PingableStateBehaviour.TimedPing> timedPings;

    public static TriggerManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    /// <summary>
    /// Finds a manager already in the scene, or creates a new GameObject with one. It then
    /// initializes that manager, which also reparents it under ManagerRoot.SceneRoot while keeping
    /// its world position.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance != null)
            return;
        TriggerManager tm = FindObjectOfType<TriggerManager>();
        if(tm == null)
        {
            GameObject go = new GameObject("TriggerManager", typeof(TriggerManager));
            tm = go.GetComponent<TriggerManager>();
        }
        instance = tm;
        tm.Initialize();
    }

    private void Initialize()
    {
        // Creates fresh lists, so calling this again would drop anything already queued.
        timedActivations = new OrderedList<ActivatableStateBehaviour.TimedActivation>();
        timedPings = new OrderedList<PingableStateBehaviour.TimedPing>();
        transform.SetParent(ManagerRoot.SceneRoot, true);
    }

    protected override void Start()
    {
        base.Start();

        //! This object must be a scene object for this to work!
        if (instance == null)
        {
            // Becomes the instance only if none was set. If EnsureExistence already chose this
            // object, instance equals this and Initialize does not run again.
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            // A second manager logs a warning and destroys only this component, leaving its
            // GameObject in place.
            UnityExtensions.Warning(this, "Multiple TriggerManager Managers in scene.");
            Destroy(this);
        }
    }

    public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Managed;

    public override short Identifier => -160;

    private bool HasTimedActivations => timedActivations.Count > 0;

    private bool HasTimedPings => timedPings.Count > 0;

    public IEnumerable<ActivatableStateBehaviour.TimedActivation> TimedActivations => timedActivations;

    public IEnumerable<PingableStateBehaviour.TimedPing> TimedPings => timedPings;

    public static void Enqueue(ActivatableStateBehaviour.TimedActivation activation)
    {
        Instance.EnqueueInstance(activation);
    }

    public static void Enqueue(PingableStateBehaviour.TimedPing ping)
    {
        Instance.EnqueueInstance(ping);
    }

    /// <summary>
    /// Removes nothing itself. It walks the queue from the back and collects matching pings into
    /// toRemove for UpdatePings, so a collected ping that comes due first still fires.
    /// </summary>
    public static void RemoveBySender(ErrorLessStateBehaviour sender)
    {
        OrderedList<PingableStateBehaviour.TimedPing> timedPings = Instance.timedPings;
        List<PingableStateBehaviour.TimedPing> removed = Instance.toRemove;
        for (int i = timedPings.Count - 1; i >= 0; i--)
        {
            if (timedPings[i].Sender == sender)
            {
                removed.Add(timedPings[i]);
            }
        }
    }

    private void EnqueueInstance(PingableStateBehaviour.TimedPing ping)
    {
        // While ActivatableManager reports propagation, the ping is neither fired nor queued.
        // Otherwise a due ping fires now and a later one is queued.
        if (!ActivatableManager.IsPropagating)
        {
            if (ping.ShouldBePinged(Time.time))
            {
                ping.Ping();
            }
            else
            {
                timedPings.Add(ping);
            }
        }
    }
    private void EnqueueInstance(ActivatableStateBehaviour.TimedActivation activation)
    {
        // Unlike pings, activations fire at once during propagation, whatever their time.
        if (ActivatableManager.IsPropagating || activation.ShouldActivate(Time.time))
        {
            activation.Activate();
        } 
        else
        {
            timedActivations.Add(activation);
        }
    }

    private void Update()
    {
        UpdateActivations();
        UpdatePings();
    }

    private void UpdateActivations()
    {
        if (!HasTimedActivations)
            return;
        float time = Time.time;
        // Count is checked first so that an emptied list ends the loop before First is read.
        while (timedActivations.Count > 0 && timedActivations.First.ShouldActivate(time))
        {
            timedActivations.First.Activate();
            timedActivations.RemoveFirst();
        }
    }

    private void UpdatePings()
    {
        if (!HasTimedPings)
            return;
        float time = Time.time;
        while (timedPings.Count > 0 && timedPings.First.ShouldBePinged(time))
        {
            timedPings.First.Ping();
            timedPings.RemoveFirst();
        }
        // Removal runs after the due pings have fired, and then the pending set is emptied.
        foreach(var removeTimedPing in toRemove)
        {
            timedPings.Remove(removeTimedPing);
        }
        toRemove.Clear();
    }

    public override void SetState(IReader reader)
    {
        // Reads activations and then pings, the same order GetState writes them.
        ReadTimedActivations(reader);
        ReadTimedPings(reader);
    }

    private void ReadTimedActivations(IReader reader)
    {
        // The activation count is one byte, so at most 255 activations are restored; pings use a
        // UInt16 count.
        int numActivations = reader.ReadByte();
        // Removes the current entries but keeps those flagged IsReceiverIgnore, which GetState
        // never writes.
        SoftClear(timedActivations);
        if (timedActivations.Capacity < numActivations)
            timedActivations.Capacity = numActivations;
        for (int i = 0; i < numActivations; i++)
        {
            timedActivations.Add(ActivatableStateBehaviour.TimedActivation.Read(reader));
        }
    }

    private void ReadTimedPings(IReader reader)
    {
        int numPings = reader.ReadUInt16();
        SoftClear(timedPings);
        if (timedPings.Capacity < numPings)
            timedPings.Capacity = numPings;
        for (int i = 0; i < numPings; i++)
        {
            PingableStateBehaviour.TimedPing ping = PingableStateBehaviour.TimedPing.Read(reader);
            // Invalid pings are logged and skipped, so the queue may end up shorter than the
            // stored count.
            if (ping.IsValid)
                timedPings.Add(ping);
            else
                Debug.LogErrorFormat("Read invalid timed ping. Index {0}.", i);
        }
    }

    private void SoftClear(OrderedList<ActivatableStateBehaviour.TimedActivation> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            // i-- after RemoveAt revisits the index the next element shifted into. For [A ignored,
            // B, C ignored], B is removed at 1, i returns to 1 after the increment, and C is kept.
            if (!list[i].IsReceiverIgnore)
                list.RemoveAt(i--);
        }
    }

    private void SoftClear(OrderedList<PingableStateBehaviour.TimedPing> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (!list[i].IsReceiverIgnore)
                list.RemoveAt(i--);
        }
    }

    public override void GetState(IWriter writer)
    {
        WriteTimedActivations(writer);
        WriteTimedPings(writer);
    }

    private void WriteTimedActivations(IWriter writer)
    {
        // Counts the entries first so that the count prefix matches what the second loop writes
        // using the same filter.
        int length = 0;
        for (int i = 0; i < timedActivations.Count; i++)
        {
            if (!timedActivations[i].IsReceiverIgnore)
                length++;
        }
        writer.WriteByte(length);
        for (int i = 0; i < timedActivations.Count; i++)
        {
            if (!timedActivations[i].IsReceiverIgnore)
                timedActivations[i].Write(writer);
        }
    }

    private void WriteTimedPings(IWriter writer)
    {
        // Same count-then-write pattern as activations, but with a UInt16 count.
        int length = 0;
        for (int i = 0; i < timedPings.Count; i++)
        {
            if (!timedPings[i].IsReceiverIgnore)
                length++;
        }
        writer.WriteUInt16(length);
        // when working with the list it's best to access it directly
        // this avoids enumerating it each loop
        for (int i = 0; i < timedPings.Count; i++)
        {
            if (!timedPings[i].IsReceiverIgnore)
                timedPings[i].Write(writer);
        }
    }
}
