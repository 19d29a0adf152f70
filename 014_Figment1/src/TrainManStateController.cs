/*
 * Turns action requests into character states, and each state into animator parameters plus a
 * movement mode for TrainManMovement. PerformAction picks a state, choosing the carrying variant
 * when the current state counts as carrying. SetStateImmediate applies it, fires the move triggers
 * and then StateChanged. Pick-up and put-down finish when the animator leaves its Idle state,
 * which moves them on to IdleCarrying or Idle. Some states blend the locomotion parameter over
 * time, stepped in Update, and saving keeps only the state byte.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class TrainManStateController : ErrorLessStateBehaviour, IActivationNode
{
	public enum TrainManAction : int
	{
		PowerDown,
		Idle,
		MoveForward,
		MoveBackwards,
		PickUp,
		PutDown,
		Brace,
		MoveForwardFromBrace
	}

	private static TrainManStateController instance;

	/// <summary>
	/// Subscribing needs the instance set in Awake; removal is skipped when there is none.
	/// </summary>
	public static event Action<TrainManState, TrainManState> StateChanged
	{
		add => instance.stateChanged.Subscribe(value);
		remove { if (HasInstance) instance.stateChanged.Unsubscribe(value); }
	}

	public ControlledAnimator controlledAnimator;

	public BehaviourTriggerCollection onMove = new BehaviourTriggerCollection("On Move");
	public BehaviourTriggerCollection onStopMove = new BehaviourTriggerCollection("On Stopped Moving");

	private AnimatorParameterWrapper<TrainManAnimatorParameter> parameters;

	public TrainManState state;

	private Action idleExitHandler;
	private bool isMoving;
	private SafeAction<TrainManState, TrainManState> stateChanged = new SafeAction<TrainManState, TrainManState>();
	/// <summary>
	/// Start time of a running locomotion blend, or null when none runs. lerpTime, locomotionFrom,
	/// locomotionTo and locomotionTimer describe that blend.
	/// </summary>
	private float? initTime;
	private float lerpTime;
	private float locomotionFrom;
	private float locomotionTo;
	private float locomotionTimer;

	private TrainManState State => state;

	public IEnumerable<IActivationNode> Receivers => LinqExtensions.Enumerable.Concat(onMove.Receivers, onStopMove.Receivers);

	/// <summary>
	/// Pushes the current isMoving to onMove and its negation to onStopMove.
	/// </summary>
	public void Propagate()
	{
		onMove.Propagate(this, isMoving);
		onStopMove.Propagate(this, !isMoving);
	}

	public static bool HasInstance => instance != null;

	public Vector3 Position => transform.position;

	private void Awake()
	{
		isMoving = false;
		parameters = new AnimatorParameterWrapper<TrainManAnimatorParameter>(controlledAnimator);
		// The handler is cached once so the same delegate instance is registered with the
		// animator.
		idleExitHandler = HandleIdleExit;

		instance = this;
	}

	protected override void Start()
	{
		base.Start();
		RegisterEvents();

		ActivatableManager.RegisterSender(this);
	}

	/// <summary>
	/// The timer grows by deltaTime times lerpTime, and Mathf.Lerp clamps it at 1. Example:
	/// lerpTime 2, from 0 to -1, gives -0.5 after 0.25 s and reaches -1 after 0.5 s, which then
	/// holds until the blend ends at 2 s.
	/// </summary>
	private void Update()
	{
		if (initTime == null)
			return;

		if (UnityEngine.Time.time < lerpTime + initTime)
		{
			locomotionTimer += UnityEngine.Time.deltaTime * lerpTime;
			parameters.SetFloat(TrainManAnimatorParameter.LocomotionState, Mathf.Lerp(locomotionFrom, locomotionTo,locomotionTimer));
		}
		else
		{
			locomotionTimer = 0f;
			initTime = null;
		}
	}

	private void RegisterEvents()
	{
		controlledAnimator.AddStateExitListener("Idle", idleExitHandler);
	}

	/// <summary>
	/// Runs when the animator leaves its Idle state: pick-up then settles into IdleCarrying and
	/// put-down into Idle. Other states ignore the exit.
	/// </summary>
	private void HandleIdleExit()
	{
		switch (state)
		{
			case TrainManState.PickingUp:
				SetStateImmediate(TrainManState.IdleCarrying);
				break;
			case TrainManState.PuttingDown:
				SetStateImmediate(TrainManState.Idle);
				break;
		}
	}

	/// <summary>
	/// Setting the current state again does nothing and raises no event. Apart from PoweredOff,
	/// each state updates movement through SetAnimatorMoveDirection before StateChanged fires with
	/// the old and new state. PoweredOff only changes animator parameters, leaving movement and
	/// isMoving as they were.
	/// </summary>
	private void SetStateImmediate(TrainManState state)
	{
		if (this.state == state)
			return;

		var previousState = this.state;

		this.state = state;
		switch (state)
		{
			case TrainManState.PoweredOff:
				SetAnimatorNotPoweredOn();
				break;
			case TrainManState.Idle:
				SetAnimatorMoveDirection(0);
				SetAnimatorLocomotionState(0);
				break;
			case TrainManState.IdleCarrying:
				SetAnimatorMoveDirection(0);
				SetAnimatorLocomotionState(1);
				break;
			case TrainManState.PickingUp:
				SetAnimatorMoveDirection(0);
				SetAnimatorLocomotionState(0);
				parameters.SetTrigger(TrainManAnimatorParameter.Carry);
				break;
			case TrainManState.PuttingDown:
				SetAnimatorMoveDirection(0);
				SetAnimatorLocomotionState(1);
				parameters.SetTrigger(TrainManAnimatorParameter.Drop);
				break;
			case TrainManState.Forward:
				SetAnimatorMoveDirection(1);
				SetAnimatorLocomotionState(0);
				break;
			// Bracing and leaving the brace start a timed blend with time 2 instead of setting the
			// locomotion value at once.
			case TrainManState.ForwardBracing:
				SetAnimatorMoveDirection(1);
				SetAnimatorLocomotionState(-1, 2);
				break;
			case TrainManState.ForwardCarrying:
				SetAnimatorMoveDirection(1);
				SetAnimatorLocomotionState(1);
				break;
			case TrainManState.Backwards:
				SetAnimatorMoveDirection(-1);
				SetAnimatorLocomotionState(0);
				break;
			case TrainManState.BackwardsCarrying:
				SetAnimatorMoveDirection(-1);
				SetAnimatorLocomotionState(1);
				break;
			case TrainManState.ForwardFromBracing:
				SetAnimatorMoveDirection(1);
				SetAnimatorLocomotionState(0, 2);
				break;
		}
		InvokeStateChanged(previousState, state);
	}

	private void InvokeStateChanged(TrainManState previousState, TrainManState state) => stateChanged.Invoke(previousState, state);

	private void SetAnimatorNotPoweredOn()
	{
		parameters.SetInt(TrainManAnimatorParameter.MoveDirection, 0);
		parameters.SetBool(TrainManAnimatorParameter.PoweredOn, false);
	}

	/// <summary>
	/// isMoving is set before the triggers so onMove sees true. For zero, onStopMove is invoked
	/// while isMoving is still true, and it is cleared afterwards. Each call restarts movement
	/// through SetMovementType, so even a change between states with the same direction picks a new
	/// nearest target and resets t.
	/// </summary>
	private void SetAnimatorMoveDirection(int moveDirection)
	{
		isMoving = true;
		if (moveDirection < 0)
		{
			TrainManMovement.SetMovementType(TrainManMovement.MovementState.MovingBackwards);
			onMove.Invoke(this, isMoving);
		}
		else if (moveDirection > 0)
		{
			TrainManMovement.SetMovementType(TrainManMovement.MovementState.MovingForward);
			onMove.Invoke(this, isMoving);
		}
		else
		{
			TrainManMovement.SetMovementType(TrainManMovement.MovementState.Stopped);
			onStopMove.Invoke(this, isMoving);
			isMoving = false;
		}
		
		parameters.SetInt(TrainManAnimatorParameter.MoveDirection, moveDirection);
		parameters.SetBool(TrainManAnimatorParameter.PoweredOn, true);
	}
	
	private void SetAnimatorLocomotionState(int locomotionState)
	{
		// Ends a running blend, so Update does not overwrite this value.
		locomotionTimer = 0f;
		initTime = null;
		parameters.SetFloat(TrainManAnimatorParameter.LocomotionState, locomotionState);
	}

	/// <summary>
	/// Starts a blend from the parameter's current value; the value itself changes only in later
	/// Update calls.
	/// </summary>
	private void SetAnimatorLocomotionState(int locomotionState, float time)
	{
		initTime = UnityEngine.Time.time;
		lerpTime = time;
		locomotionFrom = parameters.GetFloat(TrainManAnimatorParameter.LocomotionState);
		locomotionTo = locomotionState;
	}

	/// <summary>
	/// Logs an error and does nothing when no instance exists.
	/// </summary>
	public static void PerformAction(TrainManAction action)
	{
		if (HasInstance)
			instance.PerformActionInternal(action);
		else
			Debug.LogError("Train Main State Controller does not have instance");
	}

	private void PerformActionInternal(TrainManAction action)
	{
		switch (action)
		{
			case TrainManAction.PowerDown:
				SetStateImmediate(TrainManState.PoweredOff);
				break;
			case TrainManAction.Idle:
				if (IsCarryingState(state))
					SetStateImmediate(TrainManState.IdleCarrying);
				else
					SetStateImmediate(TrainManState.Idle);
				break;
			case TrainManAction.MoveForward:
				if (IsCarryingState(state))
					SetStateImmediate(TrainManState.ForwardCarrying);
				else
					SetStateImmediate(TrainManState.Forward);
				break;
			case TrainManAction.MoveBackwards:
				if (IsCarryingState(state))
					SetStateImmediate(TrainManState.BackwardsCarrying);
				else
					SetStateImmediate(TrainManState.Backwards);
				break;
			case TrainManAction.PickUp:
				SetStateImmediate(TrainManState.PickingUp);
				break;
			case TrainManAction.PutDown:
				SetStateImmediate(TrainManState.PuttingDown);
				break;
			case TrainManAction.Brace:
				SetStateImmediate(TrainManState.ForwardBracing);
				break;
			case TrainManAction.MoveForwardFromBrace:
				SetStateImmediate(TrainManState.ForwardFromBracing);
				break;
		}
	}

	/// <summary>
	/// PickingUp counts as carrying, while PuttingDown and the bracing states do not, so Idle
	/// during a put-down gives Idle.
	/// </summary>
	private static bool IsCarryingState(TrainManState state)
	{
		return state == TrainManState.IdleCarrying || state == TrainManState.PickingUp ||
		       state == TrainManState.ForwardCarrying || state == TrainManState.BackwardsCarrying;
	}
	
	/// <summary>
	/// TrainManMovement calls this on each moving fixed step with the scaled current speed.
	/// </summary>
	public static void SetSpeedMultiplier(float multiplier)
	{
		if (HasInstance)
			instance.SetSpeedMultiplierInternal(multiplier);
		else
			Debug.LogError("Train Main State Controller does not have instance");
	}

	private void SetSpeedMultiplierInternal(float multiplier)
	{
		parameters.SetFloat(TrainManAnimatorParameter.MovementSpeedFactor, multiplier);
	}

	/// <summary>
	/// Assigns the field directly, so loading applies no animator parameters, no movement change
	/// and no StateChanged event.
	/// </summary>
	public override void SetState(IReader reader)
	{
		state = (TrainManState) reader.ReadByte();
	}

	public override void GetState(IWriter writer)
	{
		writer.WriteByte((int)state);
	}
}
