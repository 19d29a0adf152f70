/*
 * Shows or hides a target based on a named configuration value read at Start. The config's string
 * value is matched case-insensitively against the active and inactive lists. A match enables or
 * disables the target's MonoBehaviours and/or the target GameObject. The component subscribes to
 * the config's change-or-save notification, so every later change runs the same match again. The
 * onActivate/onDeactivate events and the behaviour trigger collections fire from the second state
 * change onward, or from the first if pingInitialValue is set. The activated flag is persisted
 * through GetState/SetState, and Propagate pushes it to the trigger collections.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Persistence;
using LinqExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using ZaldeLix.State;

/// <summary>
/// Activates or deactivates the target gameobject or behaviours based on a config value.
/// </summary>
public sealed class ActiveOnConfigValue : ErrorLessStateBehaviour, IActivationNode
{
	public string configName;

	/// <summary>
	/// Active values are checked before inactive ones, so a string in both lists activates. A value
	/// in neither list leaves everything as it was.
	/// </summary>
	public string[] activeValues = new string[] { "true" };
    public string[] inactiveValues = new string[] { "false" };

    public GameObject target;
	[FormerlySerializedAs("onlySetComponents")]
	public bool controlComponents;
	public bool controlGameobject;

	public bool pingInitialValue;

	[FormerlySerializedAs("onActivate")]
	public BehaviourTriggerCollection onActivateBehaviours;
	[FormerlySerializedAs("onDeactivate")]
	public BehaviourTriggerCollection onDeactivateBehaviours;

    public UnityEvent onActivate;
    public UnityEvent onDeactivate;

    private IValueStore config;
    /// <summary>
    /// Filled on first access to Components and never refreshed, so behaviours added to the target
    /// later are not controlled.
    /// </summary>
    private MonoBehaviour[] components;
    private int valueChanges;
    private bool activated;

	public MonoBehaviour[] Components
	{
		get
		{
			if (components == null)
			{
				// When Target is this object, the array includes this component as well.
				components = Target.GetComponents<MonoBehaviour>();
			}

			return components;
		}
	}

	public GameObject Target
	{
		get
		{
			// An unassigned target falls back to this component's own GameObject, and the field is
			// overwritten with it.
			if (target == null)
			{
				target = gameObject;
			}

			return target;
		}
	}

    private void Awake()
    {
        activated = false;
    }

    protected override void Start()
	{
        base.Start();
        config = SaveManager.Configuration.GetConfig(configName);
        if (config == null)
        {
            Debug.LogWarning($"Cannot find config {configName}");
            // With no config, the target is forced inactive. This call counts as the first change,
            // so events fire here only when pingInitialValue is set. The early return also skips
            // subscribing and RegisterSender.
            Activate(false);
            return;
        }

        // The initial evaluation runs before subscribing. It counts as the first change, which is
        // what pingInitialValue gates.
        HandleValueChanged();
        config.OnValueChangedOrSaved += HandleValueChanged;

        ActivatableManager.RegisterSender(this);
    }

    private void Activate(bool state)
    {
        activated = state;
        // Counts every call, including ones that repeat the current state. The call from Start
        // makes this 1 and is silent unless pingInitialValue is set. Any later call makes it 2 or
        // more and always fires, even if the state did not change.
        valueChanges++;
        if (controlComponents)
        {
            for (int i = 0; i < Components.Length; i++)
            {
                Components[i].enabled = state;
            }
        }

        if (controlGameobject)
        {
            Target.SetActive(state);
        }

        if (pingInitialValue || valueChanges > 1)
        {
            if (state)
            {
                onActivate.Invoke();
            }
            else
            {
                onDeactivate.Invoke();
            }

            // Both collections are invoked on every fire with opposite flags. Activation sends
            // true to the activate set and false to the deactivate set.
            onActivateBehaviours.Invoke(this, state);
            onDeactivateBehaviours.Invoke(this, !state);
        }
    }

    private void HandleValueChanged()
    {
        string value = config.GetValueAsString();

        for (int i = 0; i < activeValues.Length; i++)
        {
            if (activeValues[i].Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                Activate(true);
                return;
            }
        }
        for (int i = 0; i < inactiveValues.Length; i++)
        {
            if (inactiveValues[i].Equals(value, StringComparison.OrdinalIgnoreCase))
            {
                Activate(false);
                return;
            }
        }
    }

    public override void SetState(IReader reader)
    {
        // Only the flag is restored here. Components and the GameObject are not touched until the
        // next value change.
        activated = reader.ReadBoolean();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(activated);
    }

    public void Propagate()
    {
        // Same opposite-flag pairing as Activate, but using the stored flag and Propagate instead
        // of Invoke.
        onActivateBehaviours.Propagate(this, activated);
        onDeactivateBehaviours.Propagate(this, !activated);
    }

    public IEnumerable<IActivationNode> Receivers => onActivateBehaviours.Receivers.Concat(onDeactivateBehaviours.Receivers);
    public Vector3 Position => transform.position;
}
