/*
 * Fires its trigger collection at most once, at a moment chosen by enableType. That moment is
 * either after a save load (held until unpause if the game is paused) or after two end-of-frame
 * waits. wasTriggered is written to and read from save state, so a restored true keeps DoPings
 * from firing again. SetupPingables adds a default ping trigger for each pingable behaviour on
 * this object, or its children, that the collection does not already target.
 */
using System.Collections.Generic;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

#nullable enable

public sealed class PingSelf : ErrorLessStateBehaviour, IActivationNode
{
	public enum EnableType
	{
		None,
		OnFirstLoad,
		OnEveryLoad,
		AfterSecondFrame
	}

	public BehaviourTriggerCollection pingThis = new BehaviourTriggerCollection();

	public bool includeChildren = false;

	public bool includeDisabled = false;

	public EnableType enableType = EnableType.OnFirstLoad;

	[FormerlySerializedAs("pingOnSpawn")]
	[HideInInspector]
	public bool onlyPingOnFirstEnable;

	private PingableStateBehaviour[]? pingables;

	[SerializeField]
	[ReadOnly]
	private bool wasTriggered;

	protected override void Start()
	{
		base.Start();
		// OnFirstLoad and OnEveryLoad subscribe the same handler here. None schedules nothing,
		// though the sender is still registered.
		switch (enableType)
		{
		case EnableType.OnFirstLoad:
			SaveManager.OnPostLoad += HandlePostLoad;
			break;
		case EnableType.OnEveryLoad:
			SaveManager.OnPostLoad += HandlePostLoad;
			break;
		case EnableType.AfterSecondFrame:
			StartCoroutine(PostLoadEmulation());
			break;
		}
		ActivatableManager.RegisterSender(this);
	}

	private System.Collections.IEnumerator PostLoadEmulation()
	{
		// Waits for the end of two frames before pinging.
		for (int i = 0; i < 2; i++)
		{
			yield return new WaitForEndOfFrame();
		}
		DoPings();
	}

	private void Reset()
	{
		SetupPingables();
	}

	private void PausedChangedHandler(bool paused)
	{
		if (!paused)
		{
			DoPings();
			// The handler unsubscribes on the first unpause, so later pause changes can't call it
			// again.
			TimeManager.PauseStateChanged -= PausedChangedHandler;
		}
	}

	private void HandlePostLoad()
	{
		if (TimeManager.IsPaused)
		{
			TimeManager.PauseStateChanged += PausedChangedHandler;
		}
		else
		{
			DoPings();
		}
	}

	private void DoPings()
	{
		if (!wasTriggered)
		{
			wasTriggered = true;
			pingThis.Invoke(this, true, 0f);
		}
	}

	public bool SetupPingables()
	{
		bool result = false;
		if (!includeChildren)
		{
			pingables = GetComponents<PingableStateBehaviour>();
		}
		else
		{
			pingables = GetComponentsInChildren<PingableStateBehaviour>(includeDisabled);
		}
		HashSet<PingableStateBehaviour> hashSet = new HashSet<PingableStateBehaviour>();
		// Triggers with no target are nulled first, then the array is compacted, so the loop below
		// never reads a null trigger.
		for (int i = 0; i < pingThis.collection.Length; i++)
		{
			if (pingThis.collection[i].pingParameter.pingableTarget == null)
			{
				pingThis.collection[i] = null;
			}
		}
		ArrayUtility.ResizeToRemoveNullReferences(ref pingThis.collection);
		BehaviourTrigger[] collection = pingThis.collection;
		for (int j = 0; j < collection.Length; j++)
		{
			hashSet.Add(collection[j].pingParameter.pingableTarget);
		}
		// For example, if this object has pingables A and B and the collection already targets A,
		// a trigger is added only for B and the method returns true.
		foreach (PingableStateBehaviour pingableStateBehaviour in pingables)
		{
			if (!hashSet.Contains(pingableStateBehaviour))
			{
				PingParameter pingParameter = new PingParameter(pingableStateBehaviour, PingParameterType.None, boolParameter: false, PlayDirection.Forward, 0, PlayControls.Play, 0f, VariableModification.Increment, boolParameterExtra1: false, boolParameterExtra2: false);
				BehaviourTrigger item = new BehaviourTrigger(BehaviourTargetType.Ping, 0f, pingParameter, (ActivatableStateBehaviour?)null, activate: true);
				pingThis.Add(item);
				result = true;
			}
		}
		return result;
	}

	public override void SetState(IReader reader)
	{
		// Reads exactly the one boolean that GetState writes, so the two methods must stay in
		// step.
		wasTriggered = reader.ReadBoolean();
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(wasTriggered);
	}

	public IEnumerable<IActivationNode> Receivers => pingThis.Receivers;

	public void Propagate()
	{
		pingThis.Propagate(this, wasTriggered, 0f);
	}

	public Vector3 Position => base.transform.position;
}
