/*
 * Moves a transform between positions taken from the children of stateParent, driven by pings. A
 * ping picks a destination state and records the current position as origin. Each Update or
 * FixedUpdate, chosen by updateMode and paused while transmit is false, advances t from 0 to 1 and
 * interpolates from origin to the destination. Start triggers fire when a move to a different
 * state begins, and stop triggers fire once t arrives at 1. GetState and SetState pack origin,
 * state, t and flags into a compact byte stream.
 */
using LinqExtensions;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class StepMoverPingable : PingableStateBehaviour
{
	[Tooltip("Interpolation used for moving this transform.")]
	public Interpolation interpolation;

	[Tooltip("Which timestep to use for the interpolation")]
	public UpdateMode updateMode;

	[Tooltip("Speed in meters per second the transform will be moved.")]
	[Optional(nameof(fixedDuration), true)] public float movementSpeed = 2f;
	[Optional(nameof(fixedDuration))] public float movementDuration = 1f;
	
	public bool fixedDuration;
	
	[Tooltip("The starting state to snap to when play is entered.")]
	public int startState;
	
	[Tooltip("Parent transform of the positions representing the states that may be moved to.")]
	public Transform stateParent;

	public bool transmit = true;

	public BehaviourTriggerCollection startTargets = new BehaviourTriggerCollection("On Start Move");
	public BehaviourTriggerCollection stopTargets = new BehaviourTriggerCollection("On Stop Move");

	bool startWasInvoked, stopWasInvoked;
	
	/// <summary>
	/// World positions of the state children, captured once in Awake; moving the children later
	/// does not change the targets.
	/// </summary>
	Vector3[] states;

	Vector3 origin;
	/// <summary>
	/// t is interpolation progress in [0, 1]; tSpeed is how much t gains per second of clock time.
	/// </summary>
	float t, tSpeed;

	float lastT;
	/// <summary>
	/// Set when a move to a different state starts and cleared when t arrives at 1, so stop
	/// triggers fire once per such move.
	/// </summary>
	bool destinationReached;
	
	int state;

	Clock UpdateClock => CoreMigrationUtility.UpdateModeToClock(updateMode);

	void Awake()
	{
		LoadStates();
		// With t and tSpeed both at zero, each update places the transform at origin, so it sits
		// at the start state until a destination is set.
		origin = states[startState];
		state = startState;
		startWasInvoked = stopWasInvoked = false;
	}

	void LoadStates()
	{
		if(!stateParent)
		{
			states = new Vector3[0];
			this.Error("Missing move states for {0}", name);
			return;
		}
		
		states = stateParent.GetChildren().Select(t => t.position).ToArray();
	}

	void Update ()
	{
		if(!transmit || updateMode == UpdateMode.Physics)
		{
			return;
		}
		
		UpdateT();
		UpdatePosition();
	}

	void FixedUpdate()
	{
		if(!transmit || updateMode != UpdateMode.Physics)
		{
			return;
		}
		
		UpdateT();
		UpdatePosition();
	}

	void UpdateT()
	{
		lastT = t;
		// Example: with tSpeed 0.5 and a 0.1 s delta, t goes from 0.4 to 0.45, and MoveTowards
		// never passes 1.
		t = Mathf.MoveTowards(t, 1f, UpdateClock.GetDeltaTime() * tSpeed);
	
		// Always invoke StopTargets when destination is reached.
		if(lastT < t && t == 1f && destinationReached)
		{
			destinationReached = false;
			InvokeStopTargets();
		}
	}

	void UpdatePosition()
	{
		// Position is always recomputed from origin and t, not accumulated, so rewriting origin,
		// state or t takes effect on the next call.
		CachedTransform.position = Interpolate.Get(origin, states[state], t, interpolation);
	}

	void InvokeStartTargets()
	{
		startTargets.Invoke(this, true);
		startWasInvoked = true;
	}
	
	void InvokeStopTargets()
	{
		stopTargets.Invoke(this, true);
		stopWasInvoked = true;
	}

	/// <summary>
	/// Only filters parameter types here; the effect of each accepted type is applied in
	/// AppearPinged.
	/// </summary>
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch(parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Bool:
			case PingParameterType.Int:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			case PingParameterType.Float:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch(parameter.parameterType)
		{
			// Moves to next state when pinged.
			case PingParameterType.None:
				// Wraps to the first state after the last; with 3 states, state 2 goes to 0.
				SetDestination((state + 1) % states.Length);
				break;
			case PingParameterType.Bool:
				// A false bool pauses movement in both update loops without resetting t.
				transmit = parameter.boolParameter;
				break;
			case PingParameterType.Int:
				SetDestination(parameter.intParameter);
				break;
			case PingParameterType.Float:
				SetMoveSpeed(parameter.floatParameter);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	/// <summary>
	/// origin is taken from the current position, so a move that is interrupted restarts from
	/// wherever the transform is. t is reset (0 by default), so the new move runs its full duration
	/// or distance.
	/// </summary>
	void SetDestination(int state, float t = 0f)
	{
		if(this.state != state)
		{
			InvokeStartTargets();
			destinationReached = true;
		}
		
		origin = CachedTransform.position;

		this.state = state;
		this.t = t;
		
		// Example: a fixed duration of 2 gives tSpeed of about 0.5, so t reaches 1 after 2
		// seconds. Without a fixed duration, a speed of 2 m/s over 4 m gives tSpeed 0.5, the same
		// 2 seconds.
		if(fixedDuration)
		{
			tSpeed = 1f / (movementDuration + float.Epsilon);
		}
		else
		{
			tSpeed = movementSpeed / Vector3.Distance(origin, states[state]);
		}

		// Applied immediately; since origin equals the current position and t is 0 by default, the
		// transform does not jump.
		UpdatePosition();
	}

	void SetMoveSpeed(float value)
	{
		// Only affects moves started later, because tSpeed is computed in SetDestination.
		movementSpeed = value;
	}

	public override void Propagate()
	{
		startTargets.Propagate(this, startWasInvoked);
		stopTargets.Propagate(this, stopWasInvoked);
	}

	public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers => startTargets.Receivers.Concat(stopTargets.Receivers);

	public override void GetState(IWriter writer)
	{
		writer.Write(origin);
		writer.WriteByte(state);

		var packed = (byte)0;

		// Bit 0 marks t as exactly 0 or 1, and bit 1 tells which, so t is written only while a
		// move is in progress. For example, t 0.4 writes both bits clear followed by the float.
		var reachedDestination = t == 0f || t == 1f;
		packed = packed.Set(0, reachedDestination);
		packed = packed.Set(1, t != 0f);
		packed = packed.Set(2, transmit);
		packed = packed.Set(3, startWasInvoked);
		packed = packed.Set(4, stopWasInvoked);
		
		writer.Write(packed);

		if(!reachedDestination)
		{
			writer.Write(t);
		}
	}

	/// <summary>
	/// Reads fields in exactly the order GetState writes them. The trailing float is present only
	/// when bit 0 is clear.
	/// </summary>
	public override void SetState(IReader reader)
	{
		origin = reader.ReadVector3();
		state = reader.ReadByte();

		var packed = reader.ReadByte();

		if(packed.Get(0))
		{
			t = packed.Get(1) ? 1f : 0f;
		}
		else
		{
			t = reader.ReadSingle();
		}

		transmit = packed.Get(2);
		startWasInvoked = packed.Get(3);
		stopWasInvoked = packed.Get(4);

		UpdatePosition();
	}
}
