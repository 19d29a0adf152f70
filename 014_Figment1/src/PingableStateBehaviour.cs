/*
 * Base for components that receive pings. Ping decides whether to accept a ping and puts it on the
 * TriggerManager queue as a TimedPing with a priority built from a due time. TimedPing.Ping later
 * delivers it through SafeAppearPinged to the subclass's AppearPinged. Subclasses override Ping to
 * refuse parameter types they cannot use, and they implement AppearPinged to act. A component
 * whose object was disabled at scene start is checked once when queuing and again on delivery,
 * unless disabledAtStartBehaviour is AllowPings. TimedPing can write and read itself.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.LegacyManagers;
using ZaldeLix.State;
using UnityEngine;

// This class should be derived by any actors that are handling ping receiving
public abstract class PingableStateBehaviour : ErrorLessStateBehaviour, IActivationNode
{
    /// <summary>
    /// Shared empty array returned by the default Receivers, so components without downstream nodes
    /// return an empty, non-null sequence.
    /// </summary>
    public static readonly ActivatableStateBehaviour[] EMPTY = new ActivatableStateBehaviour[0];

    public enum DisabledOnStartBehaviour : int
    {
        IgnorePings = 0,
        AllowPings = 1
    }
    /// <summary>
    /// Set per component. With IgnorePings, pings to an inactive object are dropped before queuing,
    /// and pings to one not enabled at start are dropped at delivery.
    /// </summary>
    public DisabledOnStartBehaviour disabledAtStartBehaviour;
    
    // Receives a single message from another pingable actor
    public abstract void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter);


    static PingableStateBehaviour()
    {
    }

    /// <summary>
    /// The priority is built from Time.time plus animationDelay, with index as its second argument.
    /// A ping sent at time 10 with delay 0.5 uses 10.5 and index. Only activeSelf is checked here,
    /// so an inactive parent does not stop queuing.
    /// </summary>
    public virtual void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (!gameObject.activeSelf && disabledAtStartBehaviour != PingableStateBehaviour.DisabledOnStartBehaviour.AllowPings)
        {
            // This pingable state behaviour belongs to a gameobject that was disabled at start of scene
            // And the pingable state behaviour's designer has chosen to not accept pings in this situation
            // Skip!
            return;
        }
        TriggerManager.Enqueue(new TimedPing(sender, this, parameter, new Priority(Time.time + animationDelay, index)));
    }

    public virtual bool CanBeInvoked
    {
        get
        {
            // Depends on WasEnabledAtStart from the base class, not on the object's current active
            // state.
            return WasEnabledAtStart || disabledAtStartBehaviour == DisabledOnStartBehaviour.AllowPings;
        }
    }

    /// <summary>
    /// The delivery gate for queued pings, so a ping that passed the queuing check can still be
    /// dropped here.
    /// </summary>
    public void SafeAppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (!CanBeInvoked)
        {
            return;
        }
        AppearPinged(sender, parameter);
    }

    public virtual void Propagate() {}

    public virtual IEnumerable<IActivationNode> Receivers
    {
        get { return EMPTY; }
    }

    public Vector3 Position
    {
        get { return transform.position; }
    }

    protected void LogWrongTypeError(PingParameter parameter)
    {
        UnityExtensions.Error(this, "{0} cannot handle parameter type {1}", GetType(), parameter.parameterType);
    }

    /// <summary>
    /// One queued delivery: who sent it, who receives it, the value and when it falls due. The
    /// queue's ordering comes from the priority alone.
    /// </summary>
    public struct TimedPing : IComparable<TimedPing>
    {
        private ErrorLessStateBehaviour sender;
        private PingableStateBehaviour receiver;
        private PingParameter parameter;
        private Priority priority;

        public ErrorLessStateBehaviour Sender
        {
            get { return sender; }
        }

        public PingableStateBehaviour Receiver
        {
            get { return receiver; }
        }

        public Boolean IsValid
        {
            // Read can build a ping with a null receiver when the id lookup fails, and such a ping
            // reports false here.
            get { return receiver != null && parameter != null; }
        }

        public Boolean IsReceiverIgnore
        {
            get { return receiver.IgnoreIdentifier(); }
        }

        public Priority Priority
        {
            get { return priority; }
        }

        public TimedPing(ErrorLessStateBehaviour sender, PingableStateBehaviour receiver, PingParameter parameter, Priority priority)
        {
            this.sender = sender;
            this.receiver = receiver;
            this.parameter = parameter;
            this.priority = priority;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is TimedPing))
            {
                return false;
            }
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return this.sender.GetHashCode() ^ this.receiver.GetHashCode() ^ this.parameter.GetHashCode() ^ this.priority.GetHashCode();
        }

        public override String ToString()
        {
            return String.Format("{0}->{1} [{2}] ({3})", this.sender, this.receiver, this.parameter, this.priority);
        }


        /// <summary>
        /// Compares priority only, so two pings with equal priorities rank the same whatever their
        /// sender or value.
        /// </summary>
        public int CompareTo(TimedPing other)
        {
            return priority.CompareTo(other.priority);
        }

        private static bool Equals(TimedPing a, TimedPing b)
        {
            return a.sender == b.sender
                   && a.receiver == b.receiver
                   && a.parameter == b.parameter
                   && a.priority == b.priority;
        }

        /// <summary>
        /// Due once the priority's primary value is at or below the given time. A ping whose value
        /// is 10.5 waits until the time reaches 10.5.
        /// </summary>
        public bool ShouldBePinged(float time)
        {
            return priority.primaryNiceness <= time;
        }

        /// <summary>
        /// Goes through SafeAppearPinged, so the receiver's start-of-scene rule applies again at
        /// delivery.
        /// </summary>
        public void Ping()
        {
            receiver.SafeAppearPinged(sender, parameter);
        }


        /// <summary>
        /// Reads in the order Write uses: sender id, receiver id, parameter, then priority. A
        /// missing receiver is logged, but reading carries on through the parameter and priority,
        /// and the returned ping has a null receiver.
        /// </summary>
        public static TimedPing Read(IReader reader)
        {
            var sender = IdentifiableManager.Get<ErrorLessStateBehaviour>(reader.ReadInt16());
            var receiverId = reader.ReadInt16();
            var receiver = IdentifiableManager.Get<ErrorLessStateBehaviour>(receiverId) as PingableStateBehaviour;
            if (receiver == null)
            {
                Debug.LogErrorFormat("Could not get Timed Ping Receiver. ID: {0}", receiverId);
            }
            var parameter = PingParameter.Read(reader);
            // Uses the time-offset read that pairs with WriteWithTimeOffset in Write.
            var priority = global::Priority.ReadWithTimeOffset(reader);
            return new TimedPing(sender, receiver, parameter, priority);
        }

        public void Write(IWriter writer)
        {
            TimedPing.Write(this, writer);
        }
            
        /// <summary>
        /// Writes both identifiers before the parameter, and Read expects them as 16-bit values in
        /// that order.
        /// </summary>
        static void Write(TimedPing ping, IWriter writer)
        {
            writer.Write(ping.sender.Identifier);
            writer.Write(ping.receiver.Identifier);
            ping.parameter.Write(writer);
            ping.priority.WriteWithTimeOffset(writer);
        }
    }
}
