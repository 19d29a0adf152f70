/*
 * Fades a ControlledAudioSource's volume between the level it had at Start and
 * normalizedTargetVolume, driven by a bool ping. A progress value t moves toward targetT (1 for
 * true, 0 for false) at 1/fadeInDuration or 1/fadeOutDuration, and each step writes the
 * interpolated volume. Saving packs the target, t and the volume into one byte, and writes a float
 * only for a value that is not exactly 0 or 1.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class AudioSourceVolumePingable : PingableStateBehaviour
{
    [Tooltip("Fade in duration, in seconds. Audio volume scales linearly")]
    public float fadeInDuration;

    [Tooltip("Fade out duration, in seconds. Audio volume scales linearly")]
    public float fadeOutDuration;

    [FormerlySerializedAs("volumeMultiplier")]
    [FormerlySerializedAs("targetVolume")]
    [Tooltip("Target volume, when activated")]
    public float normalizedTargetVolume;

    [Tooltip("Target AudioSource to control")]
    public ControlledAudioSource targetControlledAudioSource;

    /// <summary>
    /// t = 0 maps back to this level, so a false ping fades back to the starting volume rather than
    /// to silence.
    /// </summary>
    private float startVolume; // The volume of the audiosource at the start of the controlling.

    private float t, targetT;
    private float FadeSpeed { get { return targetT > t ? FadeInSpeed : FadeOutSpeed; } }
    private float FadeInSpeed { get { return 1.0f / fadeInDuration; } }
    private float FadeOutSpeed { get { return 1.0f / fadeOutDuration; } }

    private void Awake()
    {
        t = 0.0f;
        targetT = 0.0f;
    }

    protected override void Start()
    {
        base.Start();
        startVolume = targetControlledAudioSource.Volume;
    }

    private void Update()
    {
        UpdateVolume();
    }


    private void UpdateVolume()
    {
        // No volume is written while t rests at its target.
        if (t == targetT)
        {
            return;
        }

        t = MathUtility.MoveTowards(t, targetT, FadeSpeed, Time.deltaTime);
        // Example: startVolume 0.2, normalizedTargetVolume 1 and t 0.5 give a volume of 0.6.
        targetControlledAudioSource.Volume = Mathf.Lerp(startVolume, normalizedTargetVolume, t);
    }

    #region Save/Load

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        var packedData = reader.ReadByte();

        // Bit 0 restores only whether the target is 1 or 0.
        targetT = BooleanPacker.Get(packedData, 0) ? 1 : 0;

        // Bit 1 means t was exactly 0 or 1, and bit 2 says which one; otherwise a float follows.
        // The float for t comes before the float for the volume, in GetState's order.
        if (BooleanPacker.Get(packedData, 1))
        {
            t = BooleanPacker.Get(packedData, 2) ? 1 : 0;
        }
        else
        {
            t = reader.ReadSingle();
        }

        if(BooleanPacker.Get(packedData, 3))
        {
            // The volume is restored straight onto the source. startVolume is not saved and keeps
            // the value from Start.
            targetControlledAudioSource.Volume = BooleanPacker.Get(packedData, 4) ? 1 : 0;
        }
        else
        {
            targetControlledAudioSource.Volume = reader.ReadSingle();
        }
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        byte packedData = 0;
        packedData = BooleanPacker.Set(packedData, 0, targetT != 0);
        // Endpoints are encoded in bits to avoid writing a float. Example: t 0.4 leaves bit 1
        // false and appends 0.4 after the byte.
        bool tAtEnd = t == 0.0F || t == 1.0F;
        packedData = BooleanPacker.Set(packedData, 1, tAtEnd);
        packedData = BooleanPacker.Set(packedData, 2, t != 0);
        var targetVolume = targetControlledAudioSource.Volume;
        bool volumeAtEnd = targetVolume == 0 || targetVolume == 1;
        packedData = BooleanPacker.Set(packedData, 3, volumeAtEnd);
        packedData = BooleanPacker.Set(packedData, 4, targetVolume != 0);
        writer.Write(packedData);

        if (!tAtEnd)
        {
            writer.Write(t);
        }

        if(!volumeAtEnd)
        {
            writer.Write(targetVolume);
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            targetT = parameter.boolParameter ? 1 : 0;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }
    #endregion
}
