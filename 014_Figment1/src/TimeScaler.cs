using UnityEngine;

public sealed class TimeScaler : MonoBehaviour {

    public float timeMultiplier = 1.0f;

    public float sliderValue = 1.0f;

    //Used to update time scale in real-time in Play mode
    public bool updateInPlay = false;

    void Start()
    {
        // Applied once at start; later edits of timeMultiplier have no effect.
        Time.timeScale = timeMultiplier;
    }

    void OnGUI()
    {
        // The slider is always drawn and clamped to 0.1–1, but only drives the time scale when
        // updateInPlay is set.
        sliderValue = GUI.HorizontalSlider(new Rect(25, 25, 200, 30), sliderValue, 0.1f, 1.0f);

        if(updateInPlay)
        {
            Time.timeScale = sliderValue;
        }
    }
}
