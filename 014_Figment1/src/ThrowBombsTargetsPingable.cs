/*
 * When pinged with no parameter, writes its own target list and includePlayer flag onto the
 * bombThrower it references. It accepts only parameterless pings and logs an error for every other
 * type. It has no state to save, so GetState and SetState write and read nothing.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class ThrowBombsTargetsPingable : PingableStateBehaviour
{
	public ThrowBombsPingable bombThrower;

	public Transform[] targets;
	public bool       includePlayer;

	public override IIdentifiableStateType StateBehaviourType => BaseIdentifiableStateType.ErrorLessStateBehaviour;

	public void SetTargets(ThrowBombsPingable thrower)
	{
		if (thrower != null)
		{
			// Assigns the array reference, so later changes to this component's targets array are
			// also seen by the thrower.
			thrower.targets       = targets;
			thrower.includePlayer = includePlayer;
		}
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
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
				SetTargets(bombThrower);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}
	
	/// <summary>
	/// Writes nothing; SetState reads nothing, so the two stay in step.
	/// </summary>
	public override void GetState(IWriter writer)
	{
	}

	public override void SetState(IReader reader)
	{
	}
}
