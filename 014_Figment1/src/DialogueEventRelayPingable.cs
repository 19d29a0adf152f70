/*
 * Relays dialogue events into activation triggers while transmit is on. Start registers this
 * object as a sender and subscribes HandleDialogueEvent to targetDialogueEvent and to every entry
 * of additionalEvents. Each event then invokes the activations with an activated signal and no
 * delay. Bool pings switch transmit, any other ping type is logged as the wrong type, and transmit
 * is the only saved state.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Has the ability to activate all attached behaviours using identification based triggers, when a given dialogue event is localized with subtitles.
/// </summary>
public sealed class DialogueEventRelayPingable : PingableStateBehaviour
{


    [Tooltip("Dialogue event to watch")]
    public DialogueEvent targetDialogueEvent;
    public DialogueEvent[] additionalEvents;
    [Tooltip("Targets to call when dialogue event is triggered from subtitles")]
    public BehaviourTriggerCollection activations;
    /// <summary>
    /// Starts off, so events are ignored until a Bool ping or loaded state turns transmitting on.
    /// </summary>
    [Tooltip("If true, targets will be called when event is triggered, else nothing happens.")]
    public bool transmit = false;
    public override IEnumerable<IActivationNode> Receivers
    {
        get { return activations.Receivers; }
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
        DialogueManager.Instance.AddSubscriber(HandleDialogueEvent, targetDialogueEvent);
        if (additionalEvents != null)
        {
            foreach (DialogueEvent e in additionalEvents)
            {
                DialogueManager.Instance.AddSubscriber(HandleDialogueEvent, e);
            }
        }        
    }

    private void HandleDialogueEvent()
    {
        if (transmit)
        {
            activations.Invoke(this, true, 0f);
        }
    }

    /// <summary>
    /// No record of past events is kept, so propagation always reports the targets as not
    /// activated.
    /// </summary>
    public override void Propagate()
    {
        activations.Propagate(this, false, 0f);
    }
    

    #region PingableStateBehaviour implementation
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            transmit = parameter.boolParameter;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }
	#endregion

	#region IReader implementation
	public override void SetState(IReader reader)
    {
        transmit = reader.ReadBoolean();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(transmit);
    }
    #endregion
}
