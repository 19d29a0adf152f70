/*
 * Starts or stops this component's camera shake on the camera controller in response to Bool
 * pings, and saves whether the shake is active. Any other parameter type is logged as an error.
 */
using UnityEngine;
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class CameraShakePingable : PingableStateBehaviour {

	public CameraShake cameraShake;

	bool active;

	void Awake() {
		active = false;
	}

	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
		if (parameter.parameterType == PingParameterType.Bool) {
			base.Ping(sender, parameter, animationDelay, index);
			return;
		}
		LogWrongTypeError(parameter);
	}

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {

		if (parameter.parameterType == PingParameterType.Bool) {
			SetActive(parameter.boolParameter);
			return;
		}

		LogWrongTypeError(parameter);
	}

	public override void SetState(IReader reader) {
		SetActive(reader.ReadBoolean());
	}

	public override void GetState(IWriter writer) {
		writer.Write(active);
	}

	void SetActive(bool active) {
		// With no camera controller nothing happens and active keeps its old value, so the saved
		// state reflects only a shake that was actually applied or removed.
		if (CameraManager.CameraController != null) {
			if (active) {
				CameraManager.CameraController.SetCameraShake(cameraShake, this);
			}
			else {
				CameraManager.CameraController.RemoveShake(this);
			}
			this.active = active;
		}
	}
}
