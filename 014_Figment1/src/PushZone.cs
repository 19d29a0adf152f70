/*
 * Abstract base for zones that push or pull the player. ColliderEvents enter and exit callbacks
 * set Triggered, and Triggered also sets the component's enabled flag, so FixedUpdate runs only
 * while the player is inside. FixedUpdate calls the subclass's DoGravity only when the zone is
 * both Active and Triggered. Active drives an optional interpolator toward 1 or 0. Pings can
 * toggle, set or reset the zone. Saved state holds the two flags followed by the interpolator's
 * state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public abstract class PushZone : PingableStateBehaviour
{
	public enum GravityMode
	{
		Pull = 1,
		Push = 2
	}

	// Data here

	[ReadOnly, SerializeField]
	protected bool triggered;

	public GravityMode gravityMode = GravityMode.Pull;
	
	public bool active = true;
	protected abstract float PlayerSqrDistance { get; }
	public ColliderEvents colliderEvents;
	
	public TInterpolator interpolator;
	[Range (0.001f, 10f)]
	public float power;

	protected abstract void DoGravity();

	protected virtual bool Triggered
	{
		get { return triggered; }
		set
		{
			triggered = value;
			// Disabling the component stops Unity from calling FixedUpdate, so a zone the player
			// is not in costs nothing per physics step.
			enabled = value;
		}
	}

	public virtual bool Active
	{
		get { return active; }
		set
		{
			active = value;
			if(interpolator != null)
			{
				float target = active ? 1 : 0;
				interpolator.SetTarget(target);
			}
		}
	}
	
	protected ColliderEvents ColliderEvents
	{
		get
		{
			// If no ColliderEvents was assigned, one is added on first use.
			if (colliderEvents == null)
				colliderEvents = gameObject.AddComponent<ColliderEvents>();

			return colliderEvents;
		}
		set
		{
			colliderEvents = value;
		}
	}

	/// Unity

	protected override void Start()
	{
		base.Start();
		// Writing the serialized value back through the setter makes enabled match triggered from
		// the start.
		Triggered = triggered;
		ColliderEvents.TriggerEnter += HandleTriggerEnter;
		ColliderEvents.TriggerExit += HandleTriggerExit;
	}

	protected virtual void FixedUpdate()
	{
		if (Active)
		{
			if (Triggered)
			{
				DoGravity();
			}
		}
	}

	// Trigger Code

	void HandleTriggerExit(ColliderEvents colliderEvents, Collider collider)
	{
		if (PlayerManager.IsPlayer(collider))
		{
			Triggered = false;
		}
	}

	void HandleTriggerEnter(ColliderEvents colliderEvents, Collider collider)
	{
		if (PlayerManager.IsPlayer(collider))
		{
			Triggered = true;
		}
	}

	/// State

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		// Only None, Bool and Reset are forwarded to the base handling; any other type is logged
		// as an error.
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Bool:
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
				// None flips the current state, and Bool sets it directly.
				Active = !Active;
				break;
			case PingParameterType.Bool:
				Active = parameter.boolParameter;
				break;
			case PingParameterType.Reset:
				// Reset deactivates the whole GameObject rather than clearing the flags.
				gameObject.SetActive(false);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	public override void GetState(IWriter writer)
	{
		// Active is written before Triggered, and SetState must read them back in that same order
		// before the interpolator data.
		BooleanWriter bWriter = new BooleanWriter(writer);
		bWriter.Write(Active);
		bWriter.Write(Triggered);
		bWriter.Close();
		if(interpolator != null)
		{
			interpolator.GetState(writer);
		}
	}

	public override void SetState(IReader reader)
	{
		BooleanReader bReader = new BooleanReader(reader);
		Active = bReader.Read();
		// Triggered is restored after Active, and it also restores the enabled flag.
		Triggered = bReader.Read();
		if(interpolator != null)
		{
			interpolator.SetState(reader);
		}
	}
}
