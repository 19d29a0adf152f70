/*
 * Describes one outgoing link from a sender. An Activate link forwards an on/off signal to an
 * ActivatableStateBehaviour; every other target type sends a ping to the target held in
 * pingParameter. Invoke adds the link's own animationDelay to the caller's delay before
 * forwarding.
 */
using System;
using ZaldeLix.Identifiable;
using UnityEngine;

[Serializable]
public sealed class BehaviourTrigger
{


	public string Name
	{
		get
		{
			switch (targetType)
			{
				case BehaviourTargetType.Activate:
					return target != null ? target.name : "_Null";

				default:
					return pingParameter.pingableTarget != null ? pingParameter.pingableTarget.name : "_Null";
			}
			
		}
	}


	public BehaviourTargetType targetType = BehaviourTargetType.Ping;
	public float animationDelay;
	public PingParameter pingParameter;
	public ActivatableStateBehaviour target;
	public bool activate = true;
	
	/// <summary>
	/// The ping parameter is copied through its own Clone, while the target reference is shared
	/// with the original.
	/// </summary>
	public BehaviourTrigger Clone() => new BehaviourTrigger(targetType, animationDelay, pingParameter?.Clone(), target, activate);

	public BehaviourTrigger() : this(BehaviourTargetType.Ping, 0f, new PingParameter(), null, true) { }
	
	public BehaviourTrigger(ActivatableStateBehaviour target)
		: this(target, true, 0f) { }

	public BehaviourTrigger(ActivatableStateBehaviour target, bool activate, float animationDelay)
		: this(BehaviourTargetType.Activate,animationDelay, null, target, activate) { }
	
	public BehaviourTrigger(BehaviourTargetType targetType, float animationDelay, PingParameter pingParameter,
		ActivatableStateBehaviour activatableTarget, bool activate)
	{
		this.targetType = targetType;
		this.animationDelay = animationDelay;
		this.pingParameter = pingParameter;
		target = activatableTarget;
		this.activate = activate;
	}

	public void Invoke(ErrorLessStateBehaviour sender, bool activated, float animationDelay, int index)
	{
		switch (targetType)
		{
			case BehaviourTargetType.Activate:

				if (target != null)
					target.SetActivated(sender, !activate ^ activated, this.animationDelay + animationDelay);

				break;
		
			default:

				// Ping links fire only on activated signals; a deactivating signal sends nothing.
				if (activated && pingParameter != null && pingParameter.pingableTarget != null)
					pingParameter.pingableTarget.Ping(sender, pingParameter, this.animationDelay + animationDelay, index);

				break;
		}
	}

	public IActivationNode Target
	{
		get
		{
			switch (targetType)
			{
				case BehaviourTargetType.Activate:
					return target;
				
				default:
					return pingParameter.pingableTarget;
			}
		}
	}

}
