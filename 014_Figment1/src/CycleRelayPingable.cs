/*
 * Holds several trigger collections. On each None ping while transmit is true, it activates the
 * collection at the current index, deactivates all the others, and then advances the index through
 * a Sequence in the configured mode. Bool pings switch transmit, Int pings jump to an index, and
 * Reset pings remove this sender's pending timed activations from TriggerManager. Awake builds the
 * sequence from targets, mode and index before anything reads Index, and the serialized index
 * field is kept as a mirror of the sequence's position for saving and display.
 */
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ping target that cycles through a collection of triggers using [Ping] or [None].
/// </summary>
public sealed class CycleRelayPingable : PingableStateBehaviour {

	[Tooltip("If true, triggers the targets and advances index when pinged with Trigger targets. If false, receiving Trigger targets does nothing.")]
	public bool transmit = true;
	[Tooltip("Index of targets to trigger (Zero based)")]
	public int index;
	[Tooltip("The mode used for cycling through the set of targets.")]
	public SequenceMode mode;
	[Tooltip("Collection of targets to trigger given state of index"), HideInInspector]
	public BehaviourTriggerCollection[] targets;

	private Sequence<BehaviourTriggerCollection> targetsSequence;

	/// <summary>
	/// Writing through this property keeps the sequence and the serialized field in step.
	/// </summary>
	private int Index
	{
		get
		{
			return targetsSequence.Index;
		}
		set
		{
			targetsSequence.Index = value;
			index = value;
		}
	}

	private void Awake()
	{
		targetsSequence = new Sequence<BehaviourTriggerCollection>(targets, mode, index);
	}

	protected override void Start()
	{
		base.Start();
		ActivatableManager.RegisterSender(this);
	}

	public override void Propagate()
	{
		for (int i = 0; i < targets.Length; i++)
		{
			// Only the collection at the current index is reported as activated; every other
			// collection is reported as deactivated.
			targets[i].Propagate(this, Index == i, 0f);
		}
	}

	#region PingableStateBehaviour implementation
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Bool:
			case PingParameterType.Int:
			case PingParameterType.Reset:
				base.Ping(sender, parameter, animationDelay, index);
				break;

			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
				if (transmit)
				{
					SetActivated(Index);
					// Get moves the sequence forward by mode without going through the Index
					// setter, so the field is copied back on the next line.
					targetsSequence.Get(mode);
					index = Index;
				}
				break;
			case PingParameterType.Bool:
				transmit = parameter.boolParameter;
				break;
			case PingParameterType.Int:
				Index = parameter.intParameter;
				break;
			case PingParameterType.Reset:
				TriggerManager.RemoveBySender(this);
				break;

			default:
				LogWrongTypeError(parameter);
				break;
		}
	}
	#endregion

	private void SetActivated(int index)
	{
		for (int i = 0; i < targets.Length; i++)
		{
			bool activated = i == index;
			targets[i].Invoke(this, activated, 0f);
		}
	}

	#region IReader implementation
	public override void SetState(IReader reader)
	{
		// The index is read back as a single byte, so saved indices range from 0 to 255.
		Index = reader.ReadByte();
		transmit = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		writer.WriteByte(Index);
		writer.Write(transmit);
	}
	#endregion
	#region IActivationNode implementation
	public override IEnumerable<IActivationNode> Receivers
	{
		get
		{
			if (targets != null)
			{
				for (int i = 0; i < targets.Length; i++)
				{
					if (targets[i] != null)
					{
						foreach (IActivationNode target in targets[i].Receivers)
						{
							yield return target;
						}
					}
				}
			}
		}
	}
	#endregion
}
