/*
 * When pinged with a float parameter, asks TrainManStateController to perform the configured
 * action; it saves and loads nothing.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class TrainManStatePingable : PingableStateBehaviour
{
	public TrainManStateController.TrainManAction action;

	public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.TextStateBehaviour;

	/// <summary>
	/// Non-float parameters are logged instead of being passed to the base handling.
	/// </summary>
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		if (parameter.parameterType == PingParameterType.Float)
		{
			base.Ping(sender, parameter, animationDelay, index);
		}
		else 
		{
			LogWrongTypeError(parameter);
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if (parameter.parameterType == PingParameterType.Float)
		{
			TrainManStateController.PerformAction(action);
		}
		else 
		{
			LogWrongTypeError(parameter);
		}
	}

	/// <summary>
	/// Reads and writes no data, so this behaviour takes no space in saved state.
	/// </summary>
	public override void SetState(IReader reader)
	{
		
	}

	public override void GetState(IWriter writer)
	{
		
	}
}
