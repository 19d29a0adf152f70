/*
 * When pinged with a float parameter, sends the referenced path and track index to
 * TrainManMovement as its next target, in the current direction; it saves nothing.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;

using UnityEngine;

public sealed class TrainManTrackPingable : PingableStateBehaviour
{
	public TrackReference trackReference;
	public override IIdentifiableStateType StateBehaviourType => IdentifiableStateType.TextStateBehaviour;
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
			// Has no effect while movement is stopped, because SetMovementType does not store the
			// target then.
			TrainManMovement.SetMovementType(trackReference.PathIndex, trackReference.trackIndex);
		}
		else 
		{
			LogWrongTypeError(parameter);
		}
	}

	/// <summary>
	/// No state is written or read.
	/// </summary>
	public override void SetState(IReader reader)
	{
		
	}

	public override void GetState(IWriter writer)
	{
		
	}
}
