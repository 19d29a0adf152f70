/*
 * Loads a scene entry point behind a load screen when pinged with no parameter, and logs other
 * parameter types as errors. It reports a fixed state type and saves and restores no state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class ChangeLevelPingable : PingableStateBehaviour {
	[Tooltip("The entry point specifying the scene and point in scene to go to..")]
	public SceneEntryPoint entryPoint;

	public override IIdentifiableStateType StateBehaviourType {
		get {
			return ManualStateType.ChangeLevelPingable;
		}
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
		if (parameter.parameterType == PingParameterType.None) {
			base.Ping(sender, parameter, animationDelay, index);
			return;
		}

		LogWrongTypeError(parameter);
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
		if (parameter.parameterType == PingParameterType.None) {
			SceneManager.LoadScene(entryPoint, SceneManager.LoadMode.UseLoadscreen, true);
			return;
		}

		LogWrongTypeError(parameter);
	}
	 
	/// <summary>
	/// Nothing is read here, and GetState writes nothing, so loading a save never triggers the
	/// level change.
	/// </summary>
	public override void SetState(IReader reader) {
	}

	public override void GetState(IWriter writer) {
	}
}
