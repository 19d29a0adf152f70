/*
 * Gives the camera a weight that grows as the player approaches this object, so its CameraTarget
 * settings blend in. It registers itself with the camera controller in Start, registers again on
 * later enables, and unregisters on disable. The controller then reads Weight along with the
 * position, zoom, size, scale and offset, which are passed straight through from target. Weight is
 * 0 outside farDistance and full inside nearDistance, with a linear falloff in between scaled by a
 * time ramp that HandleEnabledChanged restarts; every result goes through the chosen interpolation
 * curve.
 */
using ZaldeLix.Identifiable;
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.State;

public sealed class CameraInterpolateTrigger : ActivatableStateBehaviour, IWeightedCameraTarget {
	public float farDistance;
	public float nearDistance;

	public CameraTarget target;

	public Interpolation interpolation;


	float activationDelay;
	float activationStart;


	bool initialized;

	protected override void Awake() {
		base.Awake();

		//Due to incorrect serialization, possibly manual work in positioning on serialized scenes
		//near & far are sometimes reversed
		float far = Mathf.Max(farDistance, nearDistance);
		nearDistance = Mathf.Min(nearDistance, farDistance);
		farDistance = far;

		activationDelay = 0;
		activationStart = 0;
	}

	void OnDisable() {
		if (CameraManager.Exists) {
			CameraManager.CameraController.UnRegisterWeightedCameraTarget(this);
		}
	}

	/// <summary>
	/// OnEnable runs before Start on the first enable, so the initialized flag leaves that first
	/// registration to Start and the component does not register twice.
	/// </summary>
	void OnEnable() {
		if (initialized && CameraManager.Exists) {
			CameraManager.CameraController.RegisterWeightedCameraTarget(this);
		}
	}

	protected override void Start() {
		initialized = true;
		base.Start();
		CameraManager.CameraController.RegisterWeightedCameraTarget(this);
	}


	void OnDrawGizmos() {
		Gizmos.color = Color.green;
		GizmosUtility.DrawCircle(GetComponent<Transform>().position, farDistance, QuaternionUtility.identity, 20);

		Gizmos.color = Color.red;
		GizmosUtility.DrawCircle(GetComponent<Transform>().position, nearDistance, QuaternionUtility.identity, 20);
	}

	protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay) {
		// Restarts the fade-in ramp used by Weight, which then lasts animationDelay seconds from
		// this moment.
		activationStart = Time.time;
		activationDelay = animationDelay;
	}

	protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled) {
		//NOTHING
	}

	public float Weight {
		get {
			// The off case also goes through the curve, so the result is the curve's value at 0
			// rather than a plain 0.
			if (!AppearEnabled) return InterpolateValue(0f);

			float distanceSqr = (CachedTransform.position - PlayerManager.Position).sqrMagnitude;

			if (distanceSqr > farDistance * farDistance) {
				return InterpolateValue(0f);
			}
			if (distanceSqr < nearDistance * nearDistance) {
				return InterpolateValue(1f);
			}

			var distance = Mathf.Sqrt(distanceSqr);

			//Basically, reversed interpolated value between near and far distance
			// e.g. if near  is 2.0, far is 3.0 and distance to player is 2.5, then we return a value of 0.5
			return InterpolateValue((1f - (distance - nearDistance) / (farDistance - nearDistance)) * Mathf.Clamp01(Mathf.Clamp(Time.time - activationStart, 0.0001f, float.MaxValue) / activationDelay));
		}
	}

	public bool? UseMaxTargetZoom {
		get {
			return target.UseMaxTargetZoom;
		}
	}


	float InterpolateValue(float value) {
		return Interpolate.Get(value, interpolation);
	}

	public Vector3? GetTargetPosition(Vector3 defaultPosition) {
		return target.GetTargetPosition(defaultPosition);
	}

	public float? GetTargetZoom() {
		return target.GetTargetZoom();
	}

	public float? GetOrthographicSize(float defaultSize) {
		return target.GetOrthographicSize(defaultSize);
	}

	public Vector3? GetTargetOffset(Vector3 defaultOffset) {
		return target.GetTargetOffset(defaultOffset);
	}

	public float? GetOrthographicScale() {
		return target.OrthographicScale;
	}
}
