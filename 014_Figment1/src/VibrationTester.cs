using UnityEngine;

public sealed class VibrationTester : MonoBehaviour {

	public float amplitudeLow;
	public float frequencyLow;
	
	public float amplitudeHigh;
	public float frequencyHigh;
	
	public float side;
	
	#if UNITY_EDITOR || DEBUG
	public void AmplitudeLow (float value) {
		amplitudeLow = value;
	}
	
	public void FrequencyLow (float value) {
		frequencyLow = value;
	}
	
	public void AmplitudeHigh (float value) {
		amplitudeHigh = value;
	}
	
	public void FrequencyHigh (float value) {
		frequencyHigh = value;
	}
	
	public void Side(float value) {
		side = value;
	}
	
	void Update () {
		Vibration.VibrationValue _testValue = new Vibration.VibrationValue(amplitudeLow, frequencyLow, amplitudeHigh, frequencyHigh, side);
		
		if (InputManager.InputDevice == null) {
			return;
		}
		
		_testValue.Vibrate();
	}
	#endif
}
