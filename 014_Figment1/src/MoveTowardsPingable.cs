/*
 * Moves one controlled transform toward another at a fixed speed, stepping in Update or
 * FixedUpdate depending on what the moved transform requires. Bool pings toggle whether it moves,
 * and saved state holds only that one boolean.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class MoveTowardsPingable : PingableStateBehaviour
{
	public ControlledTransform transformToMove;
	public ControlledTransform target;
	public float speed;
	public bool isActive;

	private bool ShouldMove => transformToMove != null;

	protected override void Start()
	{
		base.Start();
		// isActive sets only the starting enabled state; pings and restored state change it
		// afterwards.
		enabled = isActive;
	}
	
	private void Update()
	{
		// Update and FixedUpdate test opposite results of RequiresFixedUpdate, so the transform is
		// never stepped from both loops.
		if (ShouldMove && !transformToMove.RequiresFixedUpdate())
		{
			MoveTowards();
		}
	}

	private void FixedUpdate()
	{
		if (ShouldMove && transformToMove.RequiresFixedUpdate())
		{
			MoveTowards();
		}
	}

	private void MoveTowards()
	{
		// Inside FixedUpdate Time.deltaTime returns the fixed step, so speed stays in units per
		// second in either loop.
		transformToMove.Position = Vector3.MoveTowards(transformToMove.Position, target.Position, speed * Time.deltaTime);
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		// Only bool parameters are accepted; any other type is logged and ignored.
		if (parameter.parameterType == PingParameterType.Bool)
		{
			base.Ping(sender, parameter, animationDelay, index);
		}
		else LogWrongTypeError(parameter);
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if (parameter.parameterType == PingParameterType.Bool)
		{
			enabled = parameter.boolParameter;
		}
		else LogWrongTypeError(parameter);
	}

	public override void SetState(IReader reader)
	{
		enabled = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(enabled);
	}
}
