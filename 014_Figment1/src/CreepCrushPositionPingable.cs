/*
 * Points a creep at a crush position taken from this object's transform plus crushOffset. A None
 * ping, while transmit is on, sets the creep's next crush position. If enqueueCrush is set, it
 * also enqueues a CrushStanding action, clearing the queue first when clearQueue is set. A Bool
 * ping sets transmit, other parameter types are logged, and only transmit is kept in saved state.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class CreepCrushPositionPingable : PingableStateBehaviour
{
	/* Public */

	[Tooltip("The creep to set the crush position for.")]
	public Creep creep;

	[Tooltip("Crush position is the position of the transform of this component. Crush offset defines the offset.")]
	public Vector3 crushOffset;

	[Optional("enqueueCrush")]
	[Tooltip("If true, clears the queue before enqueuing this action.")]
	public bool clearQueue;

	[Tooltip("If true, this component also enques a crush standing action when pinged. If false, it simply sets the position of the next crush.")]
	public bool enqueueCrush = true;

	[Tooltip("If true, triggers the action when pinged. If false, does nothing.")]
	public bool transmit = true;

	/// <summary>
	/// The offset is added in world space and does not turn with the transform: a transform at (2,
	/// 0, 5) with offset (0, 1, 0) gives (2, 1, 5).
	/// </summary>
	public Vector3 CrushPosition => transform.position + crushOffset;

	public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Normal;

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.green;
		GizmosUtility.DrawPositionMark(CrushPosition);
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Bool:
			{
				base.Ping(sender, parameter, animationDelay, index);
				break;
			}

			default:
			{
				LogWrongTypeError(parameter);
				break;
			}
		}
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
			{
				if (transmit)
				{
					// The position is updated even when enqueueCrush is off, so a later crush from
					// elsewhere can use it.
					creep.SetNextCrushPosition(CrushPosition);

					if (enqueueCrush)
					{
						// clearQueue only has an effect when enqueueCrush is set.
						if (clearQueue)
						{
							creep.ClearQueue();
						}

						creep.EnqueueAction(Creep.CreepAction.CrushStanding);
					}
				}

				break;
			}

			case PingParameterType.Bool:
			{
				transmit = parameter.boolParameter;
				break;
			}

			default:
			{
				LogWrongTypeError(parameter);
				break;
			}
		}
	}

	public override void SetState(IReader reader)
	{
		transmit = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(transmit);
	}
}
