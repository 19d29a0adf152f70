/*
 * Applies the four saved volume settings (master, music, dialogue and SFX) to exposed mixer
 * parameters. Start subscribes once to each setting's change event and pushes the current values.
 * Any single change reapplies all four. Each value is clamped to 0..1, shaped by valueMapping,
 * then scaled onto -80..0.
 */
using ZaldeLix.Persistence;
using UnityEngine;
using UnityEngine.Audio;
using ZaldeLix.Audio;
using ZaldeLix.Utility;

// Audio mixer controller wraps up the access to various audio parameters
public sealed class AudioMixerVolumeController : MonoBehaviour
{
    private bool initialized;
    private ValueStore<float> volumeMaster;
    private ValueStore<float> volumeMusic;
    private ValueStore<float> volumeDialogue;
    private ValueStore<float> volumeSFX;

    public ExtendedCurve valueMapping = new ExtendedCurve(ZaldeLix.Utility.Interpolation.ExponentialIn);

    private AudioMixer mixer;

    public AudioMixer Mixer
    {
        get
        {
            // Falls back lazily to the audio manager's mixer when none was assigned, and keeps it
            // for later calls.
            if (mixer == null)
            {
                mixer = DeprecatedAudioManager.Instance.mixer;
            }

            return mixer;
        }

        set
        {
            mixer = value;
        }
    }

    private FigmentConfiguration configuration;

    void Start()
    {
        Initilize();
        UpdateVolume();
    }

    private void Initilize()
    {
        // The flag keeps the handlers from being added twice. UpdateVolume does nothing until it
        // is set.
        if (!initialized)
        {
            configuration = SaveManager.Configuration;
            configuration.VolumeMaster.OnValueChanged += HandleVolumeChanged;
            configuration.VolumeMusic.OnValueChanged += HandleVolumeChanged;
            configuration.VolumeDialogue.OnValueChanged += HandleVolumeChanged;
            configuration.VolumeSFX.OnValueChanged += HandleVolumeChanged;
            initialized = true;
        }
    }

    void HandleVolumeChanged(float volume)
    {
        UpdateVolume();
    }

    private void UpdateVolume()
    {
        if (initialized)
        {
            Mixer.SetFloat("Master", MapValue(configuration.VolumeMaster.Value));
            Mixer.SetFloat("Music", MapValue(configuration.VolumeMusic.Value));
            Mixer.SetFloat("Voice", MapValue(configuration.VolumeDialogue.Value));
            Mixer.SetFloat("SFX", MapValue(configuration.VolumeSFX.Value));
        }
    }

    private float MapValue(float v)
    {
        v = valueMapping.Get(Mathf.Clamp01(v));
        // Curve output 0 gives -80, output 1 gives 0 and output 0.25 gives 0.25 * 80 - 80 = -60.
        return v * 80.0f + -80.0f;
    }
}
