/*
 * Works like the distance-weighted trigger, but pings switch it on and off instead of the
 * component's enabled state. Ping accepts only None or Bool parameters and records the delay.
 * AppearPinged then toggles or sets transmit, and turning it on restarts the ramp start time.
 * While transmit is off the weight is the curve's value at 0, and the time ramp applies only when
 * useDeprecatedWeightBehaviour is set. GetState and SetState persist transmit and initialized,
 * plus the ramp timing under that same condition.
 */
using UnityEngine;
using ZaldeLix.Utility;
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class CameraInterpolateTriggerPingable : PingableStateBehaviour, IWeightedCameraTarget {
	[Tooltip("If true, this component's weight will depend on the delay it has been pinged with - this makes no sense, but we can not change it this late in the production because stuff will likely break. If false, the component will act in a sane manner.")]
	public bool useDeprecatedWeightBehaviour = true;

	public float farDistance;
	public float nearDistance;

	public CameraTarget target;

	public Interpolation interpolation;


	public bool transmit = true;

	float activationDelay;
	float activationStart;

	bool initialized;

	protected override void Start() {
		base.Start();
		//Due to incorrect serialization, possibly manual work in positioning on serialized scenes
		//near & far are sometimes reversed
		float far = Mathf.Max(farDistance, nearDistance);
		nearDistance = Mathf.Min(nearDistance, farDistance);
		farDistance = far;

		activationDelay = 0;
		activationStart = 0;

		initialized = true;
		CameraManager.CameraController.RegisterWeightedCameraTarget(this);
	}

	void OnDisable() {
		if (CameraManager.Exists) {
			CameraManager.CameraController.UnRegisterWeightedCameraTarget(this);
		}
	}

	void OnEnable() {
		// Registers again only after Start has run or a restored state has marked the component
		// initialized, so the first enable does not register twice.
		if (initialized && CameraManager.Exists) {
			CameraManager.CameraController.RegisterWeightedCameraTarget(this);
		}
	}

	void OnDrawGizmos() {
		if (transmit) {
			Gizmos.color = Color.green;
		}
		else {
			Gizmos.color = Color.grey;
		}
		GizmosUtility.DrawCircle(GetComponent<Transform>().position, farDistance, QuaternionUtility.identity, 20);

		if (transmit) {
			Gizmos.color = Color.red;
		}
		else {
			Gizmos.color = Color.grey;
		}
		GizmosUtility.DrawCircle(GetComponent<Transform>().position, nearDistance, QuaternionUtility.identity, 20);
	}

	public float Weight {
		get {
			if (!transmit) return InterpolateValue(0f);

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
			var weight =  1f - (distance - nearDistance) / (farDistance - nearDistance);

			if (useDeprecatedWeightBehaviour) {
				weight *= DeprecatedActivationDelayFactor;
			}

			return InterpolateValue(weight);
		}
	}

	/// <summary>
	/// Ramps from 0 to 1 over activationDelay seconds after transmit last turned on; with a delay
	/// of 4 and 1 second elapsed it gives 0.25. The lower clamp keeps the numerator positive, so a
	/// zero delay yields infinity and Clamp01 returns 1.
	/// </summary>
	float DeprecatedActivationDelayFactor {
		get {
			return Mathf.Clamp01(Mathf.Clamp(Time.time - activationStart, 0.0001f, float.MaxValue) / activationDelay);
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

	public float? GetOrthographicScale() {
		return target.OrthographicScale;
	}

	public Vector3? GetTargetOffset(Vector3 defaultOffset) {
		return target.GetTargetOffset(defaultOffset);
	}

	public override void Ping(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
		switch (parameter.parameterType) {
			case PingParameterType.None:
			case PingParameterType.Bool:
				// Stores this ping's delay as the ramp length; the ramp start time is set
				// separately in SetTransmit.
				activationDelay = animationDelay;
				base.Ping(sender, parameter, animationDelay, index);
				return;
		}

		LogWrongTypeError(parameter);
	}

	void SetTransmit(bool state) {
		// Only turning transmit on restarts the ramp; turning it off keeps the old start time,
		// which Weight does not read while off.
		transmit = state;

		if (state) {
			activationStart = Time.time;
		}
	}

	public override void AppearPinged(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, PingParameter parameter) {
		// A None ping toggles transmit and a Bool ping sets it to the given value.
		switch (parameter.parameterType) {
			case PingParameterType.None:
				SetTransmit(!transmit);
				return;
			case PingParameterType.Bool:
				SetTransmit(parameter.boolParameter);
				return;
			default:
				LogWrongTypeError(parameter);
				return;
		}
	}

	public override void GetState(IWriter writer) {
		// The two flags are packed through a BooleanWriter and written before the optional floats,
		// in the same order SetState reads them.
		var boolWriter = new BooleanWriter(writer);
		boolWriter.Write(transmit);
		boolWriter.Write(initialized);
		boolWriter.Close();

		// The start time is saved relative to now so it stays valid after a load at a different
		// Time.time, and the delay is a duration saved as is; SetState must read the same fields
		// under the same condition or the stream misaligns.
		if (transmit && useDeprecatedWeightBehaviour) {
			float curTime = Time.time;
			writer.Write(activationDelay);
			// E.g. saved at Time.time 12 with start 10, this writes -2; loading at Time.time 50
			// gives a start of 48, so the ramp keeps its 2 elapsed seconds.
			writer.Write(activationStart - curTime);
		}
	}

	public override void SetState(IReader reader) {
		var boolReader = new BooleanReader(reader);
		transmit = boolReader.Read();
		// Restoring initialized also decides whether a later OnEnable registers the component
		// again.
		initialized = boolReader.Read();

		if (transmit && useDeprecatedWeightBehaviour) {
			float curTime = Time.time;
			activationDelay = reader.ReadSingle();
			activationStart = reader.ReadSingle() + curTime;
		}
	}
}
