/*
 * Maps a driven value t through a curve onto an exposed audio mixer parameter, scaled between min
 * and max (by default -80 to 0).
 */
using UnityEngine;
using UnityEngine.Audio;
using ZaldeLix.Utility;

public sealed class AudioMixerParameterInterpolatee : MonoBehaviour, ITInterpolatee
{
    public AudioMixer mixer;

    public float t;
    public float max = 0.0f;
    public float min = -80.0f;
    public ExtendedCurve interpolation;
    public string exposedParameter;

    void Reset()
    {
        // When the component is reset, it picks the first AudioMixer found, if there is one.
        var mixerResults = Resources.FindObjectsOfTypeAll<AudioMixer>();
        if (mixerResults.Length > 0)
            mixer = mixerResults[0];
    }

    public float T
    {
        get
        { return t; }
        set
        {
            t = value;
            if (mixer == null) { Debug.LogError("Mixer not found"); this.gameObject.SetActive(false); return; }
            // Example: a curve output of 0.5 with the default range gives -80 + 0.5 * 80 = -40.
            float v = min + interpolation.Get(t) * (max - min);
            mixer.SetFloat(exposedParameter, v);
        }
    }
}
