/*
 * Describes a rumble effect as five time curves. GetValue samples them into a VibrationValue,
 * which converts normalized values to motor frequencies in Hz and scales amplitudes by the
 * player's vibration level before calling InputManager.Vibrate. OnValidate also runs from
 * OnBeforeSerialize. It clamps both amplitude curves' keys into 0..1 and caches the time of the
 * high motor's strongest key. New instances get an amplitude falling from 1 to 0, with frequency
 * and side flat at 0.5.
 */
using UnityEngine;
using MoreMountains.NiceVibrations;
using UnityEngine.Serialization;
using ZaldeLix.Utility;

[CreateAssetMenu]
public sealed class Vibration: ScriptableObject, ISerializationCallbackReceiver {
	private static readonly Keyframe[] defaultAmplitude = new Keyframe[] {new Keyframe(0f, 1f), new Keyframe(1f, 0f)};
	private static readonly Keyframe[] defaultFrequency = new Keyframe[] {new Keyframe(0f, 0.5f), new Keyframe(1f, 0.5f)};
	
	public bool useGameSense = false;
	public bool useMobileVibration = false;
	
	[Tooltip("The power multiplier for each side vibration side. Center is max for both.")]
	public ExtendedCurve side;
	
	[Header("High motor")]

	[FormerlySerializedAs("leftInterpolation")]
	[Tooltip("Vibration strength for the high frequency motor")]
	public ExtendedCurve amplitudeHigh;
	[Tooltip("Vibration frequency for the left motor")]
	public ExtendedCurve frequencyHigh;

	
	[Header("Low motor")]

	[FormerlySerializedAs("rightInterpolation")]
	[Tooltip("Vibration strength for the low frequency motor")]
	public ExtendedCurve amplitudeLow;
	[Tooltip("Vibration frequency for the right motor")]
	public ExtendedCurve frequencyLow;

	[SerializeField]
	private float maxAmplitudeTime;
	public float MaxAmplitudeTime{
		get {
			return maxAmplitudeTime;
		}
	}

	public HapticTypes MobileVibrationType;

	private void OnValidate() {
		KeyFrameFix(amplitudeHigh);
		KeyFrameFix(amplitudeLow);

		FindMaxAmplitudeTime();
	}

	private void KeyFrameFix(ExtendedCurve curve) {
		// Keyframe is a struct, so each edited copy is written back into the array, and the curve
		// is reassigned only when a value was clamped.
		Keyframe[] keyFrames = curve.KeyFrames;
		bool hasChanged = false;

		for (int i = 0; i < keyFrames.Length; i++) {
			Keyframe keyframe = keyFrames[i];

			if (keyframe.value > 1) {
				keyframe.value = 1;
				hasChanged = true;
			} else if (keyframe.value < 0) {
				keyframe.value = 0;
				hasChanged = true;
			}

			keyFrames[i] = keyframe;
		}

		if (hasChanged) {
			curve.KeyFrames = keyFrames;
		}
	}

	private void FindMaxAmplitudeTime() {
		// Starting below any real value means the first key replaces it; the strict comparison
		// keeps the earliest of equal peaks, and with no keys the stored time is 0.
		Keyframe keyframeWithMaxValue = new Keyframe(0f, float.MinValue);
		foreach (Keyframe keyframe in amplitudeHigh.KeyFrames) {
			if (keyframe.value > keyframeWithMaxValue.value) {
				keyframeWithMaxValue = keyframe;
			}
		}
		maxAmplitudeTime = keyframeWithMaxValue.time;
	}

	public enum Side{
		Left,
		Right,
		Both
	}
	
	public struct VibrationValue {
		public const int FREQUENCY_LOW_MIN = 40;
		public const int FREQUENCY_LOW_MAX = 320;
		public const int FREQUENCY_HIGH_MIN = 80;
		public const int FREQUENCY_HIGH_MAX = 440;
		
		public const float FREQUENCY_LOW_DEFAULT = 0.5f;
		public const float FREQUENCY_HIGH_DEFAULT = 0.5f;
		public const float SIDE_DEFAULT = 0.5f;
		
		public float FrequencyHighHZ {
			get {
				// Mathf.Lerp clamps its fraction, so the result stays within 80 to 440 Hz; the
				// default 0.5 gives 260 Hz here and 180 Hz for the low motor.
				return Mathf.Lerp(FREQUENCY_HIGH_MIN, FREQUENCY_HIGH_MAX, frequencyHigh);
			}
		}
		public float FrequencyLowHZ {
			get {
				return Mathf.Lerp(FREQUENCY_LOW_MIN, FREQUENCY_LOW_MAX, frequencyLow);
			}
		}
		
		public float AmplitudeHigh{
			get {
				float vibrationLevel = SaveManager.Configuration.VibrationLevel.Value;
				// The user level is applied squared: a level of 0.5 scales amplitude by 0.25, so a
				// full amplitude of 1 becomes 0.25.
				return amplitudeHigh * vibrationLevel * vibrationLevel;
			}
		}
		
		public float AmplitudeLow{
			get {
				float vibrationLevel = SaveManager.Configuration.VibrationLevel.Value;
				return amplitudeLow * vibrationLevel * vibrationLevel;
			}
		}

		public int AmplitudeLowInt {
			get {
				// Maps the scaled amplitude onto 0..255 by truncation, so 0.25 gives 63.
				return (int) (AmplitudeLow * 255);
			}
		}

		public int AmplitudeHighInt {
			get {
				return (int) (AmplitudeHigh * 255);
			}
		}
		
		public float FrequencyLow{
			get {
				return frequencyLow;
			}
		}
		
		public float FrequencyHigh{
			get {
				return frequencyHigh;
			}
		}
		
		public float Side{
			get {
				return side;
			}
		}
		
		public float amplitudeLow;
		public float frequencyLow;

		public float amplitudeHigh;
		public float frequencyHigh;
		
		public float side;

		public static VibrationValue CreateSilent () {
			VibrationValue value = new VibrationValue();
			// Clear zeroes both amplitudes and sets frequencies and side to their 0.5 defaults, so
			// the value is silent but still in range.
			value.Clear();
			return value;
		}

		public static void VibrateSilent () {
			CreateSilent().Vibrate();
		}
		
		public VibrationValue(float amplitudeLow, float frequencyLow, float amplitudeHigh, float frequencyHigh, float side) {
			this.amplitudeLow = amplitudeLow;
			this.frequencyLow = frequencyLow;
			this.amplitudeHigh = amplitudeHigh;
			this.frequencyHigh = frequencyHigh;
			this.side = side;
		}

		public void Clear() {
			amplitudeLow = 0;
			frequencyLow = FREQUENCY_LOW_DEFAULT;
			amplitudeHigh = 0;
			frequencyHigh = FREQUENCY_HIGH_DEFAULT;
			side = SIDE_DEFAULT;
		}
		
		public override string ToString() {
			// Prints the raw amplitudes, before the vibration level is applied.
			return string.Format("Low({0}% @ {1}Hz) High({2}% @ {3}Hz)",
				amplitudeLow * 100, FrequencyLowHZ, amplitudeHigh * 100, FrequencyHighHZ);
		}
		public void Vibrate() {
			InputManager.Vibrate(this);
		}
	}
	
	public static Vibration CreateVibration() {
		// Builds the same defaults as the constructor, giving each curve its own AnimationCurve;
		// side reuses the flat 0.5 frequency keys.
		var instance = ScriptableObject.CreateInstance(typeof(Vibration)) as Vibration;
		instance.amplitudeHigh = new ExtendedCurve(new AnimationCurve(defaultAmplitude), ExtendedCurve.AnimationCurveSettings.StretchTime);
		instance.frequencyHigh = new ExtendedCurve(new AnimationCurve(defaultFrequency), ExtendedCurve.AnimationCurveSettings.StretchTime);
		instance.amplitudeLow = new ExtendedCurve(new AnimationCurve(defaultAmplitude), ExtendedCurve.AnimationCurveSettings.StretchTime);
		instance.frequencyLow = new ExtendedCurve(new AnimationCurve(defaultFrequency), ExtendedCurve.AnimationCurveSettings.StretchTime);
		instance.side = new ExtendedCurve(new AnimationCurve(defaultFrequency), ExtendedCurve.AnimationCurveSettings.StretchTime);
		return instance;
	}
	
	public Vibration() {
		amplitudeHigh = new ExtendedCurve(new AnimationCurve(defaultAmplitude), ExtendedCurve.AnimationCurveSettings.StretchTime);
		frequencyHigh = new ExtendedCurve(new AnimationCurve(defaultFrequency), ExtendedCurve.AnimationCurveSettings.StretchTime);
		amplitudeLow = new ExtendedCurve(new AnimationCurve(defaultAmplitude), ExtendedCurve.AnimationCurveSettings.StretchTime);
		frequencyLow = new ExtendedCurve(new AnimationCurve(defaultFrequency), ExtendedCurve.AnimationCurveSettings.StretchTime);
		side = new ExtendedCurve(new AnimationCurve(defaultFrequency), ExtendedCurve.AnimationCurveSettings.StretchTime);
	}
	
	public VibrationValue GetValue(float t) {
		// Samples all five curves at the same t; the argument order matches the VibrationValue
		// constructor, with the low motor first.
		return new VibrationValue(amplitudeLow.Get(t), frequencyLow.Get(t), amplitudeHigh.Get(t), frequencyHigh.Get(t), side.Get(t));
	}

	public void OnBeforeSerialize() {
		// The clamped keys and cached peak time are refreshed each time the asset is serialized.
		OnValidate();
	}
	public void OnAfterDeserialize() {
	}
}
