/*
 * Forwards pings to a creep as queued actions. Ping passes only None and Bool parameters to the
 * base class and logs any other type. In AppearPinged, a None parameter enqueues the configured
 * action, clearing the queue first if clearQueue is set. A Bool parameter switches transmit on or
 * off. Only transmit is saved and restored, so action and clearQueue always come from the
 * inspector.
 */
using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class CreepActionPingable : PingableStateBehaviour
{
	/* Public */

	[Tooltip("The creep the actions should be sent to.")]
	public Creep creep;

	[Tooltip("The action sent to the creep when this component is pinged.")]
	public Creep.CreepAction action;

	[Tooltip("If true, clears the queue before enqueuing this action.")]
	public bool clearQueue;

	[Tooltip("If true, triggers the action when pinged. If false, does nothing.")]
	public bool transmit = true;

	public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Normal;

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
				// With transmit off, a None ping does nothing, but a Bool ping can still turn
				// transmit back on.
				if (transmit)
				{
					if (clearQueue)
					{
						creep.ClearQueue();
					}

					creep.EnqueueAction(action);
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
