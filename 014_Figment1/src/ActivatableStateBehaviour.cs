/*
 * Tracks which senders currently signal this receiver on or off, and combines those signals
 * through a configurable gate into the Enabled state. SetActivated records the sender in either
 * the enablers or the disablers set and recomputes Enabled in UpdateEnabled. When the result
 * changes, or while the manager is propagating, it calls the subclass's HandleEnabledChanged and
 * queues a TimedActivation with TriggerManager. When that queued entry fires, Activate updates the
 * visible appearance through HandleAppearanceChanged, so the logical state and the appearance can
 * differ for the length of the animation delay. Awake has to create both sets before any signal
 * arrives, and Start registers the receiver and applies the default state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.LegacyManagers;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Base class for anything that can affect the state of something else, as well as receive state from things.
/// </summary>
public abstract class ActivatableStateBehaviour : ErrorLessStateBehaviour, IActivationNode
{


	//class data
	public static readonly ActivatableStateBehaviour[] EMPTY = new ActivatableStateBehaviour[0];


	//serialized
	[SerializeField, HideInInspector]
	public Logic logic = 0;
	/// <summary>
	/// Used as the starting state in Start, and again whenever there are fewer recorded signals
	/// than minimumSignalCount.
	/// </summary>
	[SerializeField, HideInInspector]
	public bool enabledByDefault = false;
	/// <summary>
	/// Number of distinct recorded senders needed before the gate logic applies; Awake sets it to
	/// 1.
	/// </summary>
	[SerializeField, HideInInspector]
	public int minimumSignalCount;


	//private
	private bool isEnabled = false;
	/// <summary>
	/// Visible state, which can lag behind the logical state; a queued TimedActivation changes it
	/// after its delay, while Start and SetState set it directly.
	/// </summary>
	private bool isAppearingEnabled = false;

	
	//protected
	protected ICollection<ErrorLessStateBehaviour> enablers;
	/// <summary>
	/// UpdateEnabler removes a sender from one set before adding it to the other, so each sender
	/// sits in at most one set, and repeated signals from the same sender count once.
	/// </summary>
	protected ICollection<ErrorLessStateBehaviour> disablers;


	/// <summary>
	/// Runs as soon as the logical state changes, before the delayed appearance update is queued.
	/// </summary>
	protected abstract void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay);
	/// <summary>
	/// Runs when a queued TimedActivation fires and the visible state differs from the one it
	/// carries.
	/// </summary>
	protected abstract void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled);


	//Properties
	public ICollection<ErrorLessStateBehaviour> Enablers => enablers;
	public ICollection<ErrorLessStateBehaviour> Disablers => disablers;


	//public properties
	public bool Enabled
	{
		get { return isEnabled; }
		protected set
		{
			isEnabled = value;
		}
	}
	
	public bool AppearEnabled { get => isAppearingEnabled; }

	public int SignalCount { get { return enablers.Count + disablers.Count; } }
	/// <summary>
	/// When false, SetActivated ignores incoming signals and HandleEnabledChangedSafe does nothing.
	/// </summary>
	public virtual bool CanBeInvoked { get { return WasEnabledAtStart; } }

	/// <summary>
	/// UpdateEnabled reads the counts of both sets without null checks, so the sets must exist
	/// before the first signal.
	/// </summary>
	protected virtual void Awake()
	{
		minimumSignalCount = 1;
		enablers = new HashSet<ErrorLessStateBehaviour>();
		disablers = new HashSet<ErrorLessStateBehaviour>();
	}

	//protected
	protected override void Start()
	{
		base.Start();
		if (!this.IgnoreIdentifier())
		{
			ActivatableManager.RegisterReceiver(this);
		}
		// Logical and visible state both start from the default, so no appearance change is queued
		// at startup.
		Enabled = enabledByDefault;
		isAppearingEnabled = Enabled;
	}

	//public
	public virtual void Propagate()
	{
		// Recomputes from the signals already recorded and reports them with no sender and no
		// delay.
		UpdateEnabled();
		HandleEnabledChangedSafe(null, 0f);
	}

	public virtual void SetActivated(ErrorLessStateBehaviour sender, bool activated, float animationDelay)
	{
		if (!CanBeInvoked)
		{
			Debug.LogWarningFormat("{0} is disabled. Skipping activation from {1}", name, sender != null ? sender.name : "NULL");
			return;
		}

		// Captured before the new signal is recorded, so that the change can be detected
		// afterwards.
		bool previouslyEnabled = Enabled;
		UpdateEnabler(sender, activated);
		UpdateEnabled();

		// During propagation the handler is reached even without a change;
		// HandleEnabledChangedSafe then lets through only receivers that the manager marks as
		// dirty.
		if (previouslyEnabled != Enabled || ActivatableManager.IsPropagating)
		{
			// With the base UpdateEnabler and the minimum of 1 set in Awake, this holds here,
			// because the sender has just been recorded in one of the sets.
			if (SignalCount >= minimumSignalCount)
			{
				HandleEnabledChangedSafe(sender, animationDelay);
			}
		}
	}

	private void HandleEnabledChangedSafe(ErrorLessStateBehaviour sender, float animationDelay)
	{
		if (CanBeInvoked && !(ActivatableManager.IsPropagating && !ActivatableManager.Instance.Dirty(this)))
		{
			HandleEnabledChanged(sender, animationDelay);
			// The priority is Time.time plus the delay, so the appearance change becomes due that
			// many seconds later.
			TriggerManager.Enqueue(new TimedActivation(sender, this, Enabled, new Priority(Time.time + animationDelay)));
		}
	}

	private void HandleAppearanceChangedInternal(ErrorLessStateBehaviour sender, bool enabled)
	{
		isAppearingEnabled = enabled;
		HandleAppearanceChanged(sender, enabled);
	}

	protected virtual void UpdateEnabler(ErrorLessStateBehaviour sender, bool activated)
	{
		if (activated)
		{
			if (disablers != null)
				disablers.Remove(sender);

			if (enablers != null)
				enablers.Add(sender);
		}
		else
		{
			if (enablers != null)
				enablers.Remove(sender);

			if (disablers != null)
				disablers.Add(sender);
		}
	}

	/// <summary>
	/// The first signal seeds the result, the remaining signals are folded in with the inner logic,
	/// and NOR and NAND invert the result at the end. Only the counts in each set matter. For
	/// example, with 2 enablers and 1 disabler, AND gives true&amp;&amp;true&amp;&amp;false =
	/// false, OR gives true, and XOR gives true^true^false = false.
	/// </summary>
	protected virtual void UpdateEnabled()
	{
		if (enablers.Count + disablers.Count < minimumSignalCount)
		{
			Enabled = enabledByDefault;
			return;
		}


		int firstEnabler, firstDisabler;
		// One enabler (or one disabler) is used as the seed, so its loop below starts at index 1
		// to avoid counting it twice.
		if (enablers.Count > 0)
		{
			Enabled = true;
			firstEnabler = 1;
			firstDisabler = 0;
		}
		else if (disablers.Count > 0)
		{
			Enabled = false;
			firstEnabler = 0;
			firstDisabler = 1;
		}
		else
		{
			// Reached only when both sets are empty and minimumSignalCount is zero or less.
			Enabled = enabledByDefault;
			return;
		}

		Logic innerLogic = Logic.OR;
		bool invert = false;

		// Any Logic value not listed here keeps the plain, non-inverted OR.
		switch (logic)
		{
			case Logic.OR:
				innerLogic = Logic.OR;
				break;

			case Logic.NOR:
				invert = true;
				innerLogic = Logic.OR;
				break;

			case Logic.NAND:
				invert = true;
				innerLogic = Logic.AND;
				break;

			case Logic.AND:
				innerLogic = Logic.AND;
				break;

			case Logic.XOR:
				innerLogic = Logic.XOR;
				break;
		}

		for (int i = firstEnabler; i < enablers.Count; ++i)
		{
			Enabled = ApplyLogic(Enabled, true, innerLogic);
		}

		for (int i = firstDisabler; i < disablers.Count; ++i)
		{
			Enabled = ApplyLogic(Enabled, false, innerLogic);
		}

		Enabled = invert ^ Enabled;
	}

	private bool ApplyLogic(bool a, bool b, Logic logic)
	{
		switch (logic)
		{
			case Logic.AND: return a && b;
			case Logic.OR: return a || b;
			case Logic.XOR: return a ^ b;

			default:
				this.Error("Unknown logic '{0}'", logic);
				return false;
		}
	}

	public override void SetState(IReader reader)
	{
		SetState(reader.ReadBoolean());
	}

	/// <summary>
	/// Drops every recorded sender and sets the logical and visible state together, so the two
	/// agree immediately.
	/// </summary>
	protected void SetState(bool state)
	{
		enablers.Clear();
		disablers.Clear();
		Enabled = state;
		isAppearingEnabled = Enabled;
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(Enabled);
	}

	#region IActivationNode

	public virtual Vector3 Position
	{
		get { return transform.position; }
	}
	public virtual IEnumerable<IActivationNode> Receivers
	{
		get { return EMPTY; }
	}

	#endregion


	/// <summary>
	/// A delayed appearance change for one receiver; entries are ordered by priority.
	/// </summary>
	public struct TimedActivation : IComparable<TimedActivation>
	{


		public bool IsValid => sender != null && receiver != null;
		public bool IsReceiverIgnore => receiver.IgnoreIdentifier();
		public ErrorLessStateBehaviour Sender => sender;
		public ActivatableStateBehaviour Receiver => receiver;
		public bool Enabled => enabled;
		public Priority Priority => priority;


		private ErrorLessStateBehaviour sender;
		private ActivatableStateBehaviour receiver;
		private bool enabled;
		private Priority priority;


		public TimedActivation(ErrorLessStateBehaviour sender, ActivatableStateBehaviour receiver, bool enabled, Priority priority)
		{
			this.sender = sender;
			this.receiver = receiver;
			this.enabled = enabled;
			this.priority = priority;
		}

		public int CompareTo(TimedActivation other)
		{
			return priority.CompareTo(other.priority);
		}

		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is TimedActivation))
				return false;

			return Equals(this, (TimedActivation)obj);
		}

		public override int GetHashCode()
		{
			return sender.GetHashCode() ^ receiver.GetHashCode() ^ enabled.GetHashCode() ^ priority.GetHashCode();
		}

		public override string ToString() => string.Format("{0}->{1} [{2}] ({3})", sender, receiver, enabled, priority);


		/// <summary>
		/// The entry is due once the stored time has been reached; for example, one queued at 10.0
		/// with a 0.5 delay is due from 10.5.
		/// </summary>
		public bool ShouldActivate(float time)
		{
			return priority.primaryNiceness <= time;
		}

		public void Activate()
		{
			// The handler runs only when the visible state actually differs, so repeated entries
			// with the same state have no effect.
			if (receiver.AppearEnabled != enabled)
			{
				receiver.HandleAppearanceChangedInternal(sender,enabled);
			}
		}

		private static bool Equals(TimedActivation a, TimedActivation b)
		{
			return a.sender == b.sender
				&& a.receiver == b.receiver
				&& a.enabled == b.enabled
				&& a.priority == b.priority;
		}

		/// <summary>
		/// The fields must be read in the order Write uses: sender id, receiver id, enabled flag,
		/// then the time-offset priority. An id that cannot be resolved is logged, and the entry is
		/// still returned with a null member, which IsValid reports.
		/// </summary>
		public static TimedActivation Read(IReader reader)
		{
			short senderId = reader.ReadInt16();
			var sender = IdentifiableManager.Get<ErrorLessStateBehaviour>(senderId);

			short receiverId = reader.ReadInt16();
			var receiver = IdentifiableManager.Get<ErrorLessStateBehaviour>(receiverId) as ActivatableStateBehaviour;

			if (sender == null)
				Debug.LogErrorFormat("Cannot read sender with id {0}.", senderId);

			if (receiver == null)
				Debug.LogErrorFormat("Cannot read receiver with id {0}", receiverId);

			return new TimedActivation(sender, receiver, reader.ReadBoolean(), Priority.ReadWithTimeOffset(reader));
		}

		public void Write(IWriter writer)
		{
			Write(this, writer);
		}

		private static void Write(TimedActivation timedActivation, IWriter writer)
		{
			writer.Write(timedActivation.sender.Identifier);
			writer.Write(timedActivation.receiver.Identifier);
			writer.Write(timedActivation.enabled);
			timedActivation.Priority.WriteWithTimeOffset(writer);
		}


	}
}
