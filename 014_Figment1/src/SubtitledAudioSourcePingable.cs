/*
 * Controls a SubtitledAudioSource from pings: play, stop, or play by index, with linear volume
 * fades. Pings set a target level, and Update steps the volume toward it. Once the volume fades to
 * zero, playback stops. Volume control is skipped when another volume component is present. The
 * fade state is saved and restored through a packed byte plus the source's own state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

[RequireComponent(typeof(SubtitledAudioSource))]
public sealed class SubtitledAudioSourcePingable : PingableStateBehaviour {
    public float fadeInDuration;
    public float fadeOutDuration;

    private SubtitledAudioSource cachedAudioSource;

    /// <summary>
    /// Current fade level, written to the source volume while fading.
    /// </summary>
    private float t;
    /// <summary>
    /// Fade target: 1 after a play ping, 0 after a stop ping.
    /// </summary>
    private float targetT;

    public bool playOnAwake = false;

    public bool dontControlVolume = false;

    private void Awake() {
        cachedAudioSource = GetComponent<SubtitledAudioSource>();
        AudioSourceVolumePingable volumePingable = GetComponent<AudioSourceVolumePingable>();
        AudioSourceVolumeInterpolatee volumeInterpolatee = GetComponent<AudioSourceVolumeInterpolatee>();
        if (volumePingable != null || volumeInterpolatee != null) {
            // Another volume component on the object owns the volume, so this one never writes it.
            dontControlVolume = true;
        }
    }

    protected override void Start() {
        base.Start();

        if (playOnAwake) {
            t = cachedAudioSource.Volume;
            targetT = cachedAudioSource.Volume;
        } else {
            t = 0;
            targetT = 0;
        }
    }

    private void Update() {
        UpdateVolume();
    }

    private void UpdateVolume() {
        // Idle when already at the target and the source volume still matches.
        if (dontControlVolume || (t == targetT && cachedAudioSource.Volume == t)) {
            return;
        }
        // Fades use the fade-out speed when moving down and the fade-in speed when moving up.
        t = MathUtility.MoveTowards(t, targetT, t > targetT ? FadeOutSpeed : FadeInSpeed, Time.deltaTime);
        cachedAudioSource.Volume = t;

        // Playback stops only after a fade-out has fully reached zero.
        if (t == 0 && targetT == 0) {
            SetPlaying(false);
        }
    }

    private float FadeInSpeed {
        get {
            // A duration of 2 s gives a speed of 0.5 per second.
            return 1 / fadeInDuration;
        }
    }

    private float FadeOutSpeed {
        get {
            return 1 / fadeOutDuration;
        }
    }

    // State related methods
    public override void SetState(IReader reader) {
        byte packed = reader.ReadByte();
        targetT = BooleanPacker.Get(packed, 0) ? 1 : 0;

        if (BooleanPacker.Get(packed, 1)) {
            t = BooleanPacker.Get(packed, 2) ? 1 : 0;
        } else {
            t = reader.ReadSingle();
        }

        cachedAudioSource.SetState(reader);
    }

    public override void GetState(IWriter writer) {
        byte packed = 0;
        packed = BooleanPacker.Set(packed, 0, targetT != 0);

        // Only an exact 0 or 1 fits in the flags. For example, t = 0.5 with target 1 sets flags 0
        // and 2 and then writes 0.5.
        bool onOrOff = t == 0 || t == 1;
        packed = BooleanPacker.Set(packed, 1, onOrOff);
        packed = BooleanPacker.Set(packed, 2, t != 0);
        writer.Write(packed);

        if (!onOrOff) {
            writer.Write(t);
        }
        cachedAudioSource.GetState(writer);
    }

    private void SetPlaying(bool playing) {
        if (playing) {
            cachedAudioSource.Play();
        } else {
            cachedAudioSource.Stop();
        }
    }

    private void SetPlaying(int index) {
        cachedAudioSource.Play(index);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
        switch (parameter.parameterType) {
            case PingParameterType.Bool:
            case PingParameterType.None:
            case PingParameterType.Int:
                // Supported types go to the base class, which is expected to route them to
                // AppearPinged.
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
        switch (parameter.parameterType) {
            case PingParameterType.None:
                SetPlaying(true);
                targetT = 1f;
                break;
            case PingParameterType.Bool:
                if (parameter.boolParameter) {
                    SetPlaying(true);
                    targetT = 1f;
                } else {
                    SetPlaying(false);
                    targetT = 0f;
                }
                break;
            case PingParameterType.Int:
                // Starts the clip at the given index and fades toward full volume.
                SetPlaying(parameter.intParameter);
                targetT = 1f;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
}
