/*
 * Switches a set of colliders on or off in response to pings: None toggles the current state, Bool
 * sets an explicit value, and the resulting flag is what gets saved. The collider list is gathered
 * in a coroutine Start after the end of the first frame. Until then, SetCollidersEnabled only
 * records the flag, and the colliders take that recorded value once they are found.
 */
using System.Collections;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Has the ability to turn attached component colliders on or off, using an xor relationship with an optional parameter.
/// </summary>
public sealed class ColliderPingable : PingableStateBehaviour {

	[Tooltip("The current active state of the colliders.")]
	public bool active;

	[Tooltip("If true, includes colliders in child objects")]
	public bool searchChildren;

	private Collider[] colliders;

	private IEnumerator Start()
	{
		base.Start();

		// Any state set before this point survives in active and is applied to the colliders once
		// they are collected below.
		yield return new WaitForEndOfFrame();

		colliders = searchChildren
			? GetComponentsInChildren<Collider>()
			: GetComponents<Collider>();

		for (int i = 0; i < colliders.Length; ++i)
		{
			colliders[i].enabled = active;
		}	
	}

	private void SetCollidersEnabled(bool enabled)
	{
		if (colliders != null)
		{
			for (int i = 0; i < colliders.Length; ++i)
			{
				if(enabled && WillTurningOnIntersectPlayer(colliders[i]))
				{
					Debug.LogErrorFormat(colliders[i], "Turning on {0} even though it intersects the player!",colliders[i]);
				}

				colliders[i].enabled = enabled;
			}
		}

		active = enabled;
	}

	/// <summary>
	/// Only colliders that are currently disabled are checked; a match is logged as an error, but
	/// the collider is still turned on.
	/// </summary>
	private bool WillTurningOnIntersectPlayer(Collider collider) => 
		!collider.enabled && (collider.gameObject.layer.LayerToMask() & PlayerManager.Layer) != 0 && collider.Check(1<<PlayerManager.Layer);

	#region State
	public override void SetState(IReader reader)
	{
		SetCollidersEnabled(reader.ReadBoolean());
	}

	public override void GetState(IWriter writer)
	{
		writer.Write(active);
	}

	#endregion

	#region Ping
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		switch (parameter.parameterType)
		{
			case PingParameterType.None:
			case PingParameterType.Bool:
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
				// A None ping flips the current state.
				SetCollidersEnabled(!active);
				break;
			case PingParameterType.Bool:
				SetCollidersEnabled(parameter.boolParameter);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	#endregion
}
