/*
 * A None, bool-true or int ping starts playback and moves the volume toward 1. A bool-false ping
 * fades to 0 and stops once volume and target both reach 0, or stops at once when there is no
 * fade, instantStop is set or the volume is not controlled. BoolExtra1 sets isActive, which gates
 * Play and Stop. Update moves the volume each frame and disables the component when done, so
 * setting enabled is what resumes a fade. Save data packs target, isActive and enabled, optionally
 * followed by the audio source's own state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using UnityEngine;

/// <summary>
/// Represents an audio source that can be controlled via a pingable to be faded in or out.
/// </summary>
[RequireComponent(typeof(ControlledAudioSource))]
public sealed class AudioSourcePingable : PingableStateBehaviour
{
    [Tooltip("The controlled audio source to control via ping.")]
    public ControlledAudioSource controlledAudioSource;

    [Tooltip("Fade in duration, in seconds. Audio volume scales linearly")]
    public float fadeInDuration;

    [Tooltip("Fade out duration, in seconds. Audio volume scales linearly")]
    public float fadeOutDuration;

    public bool isActive = true;

    // Target volume, when on / off
    private float targetT;
    /// <summary>
    /// Set in Awake when another volume driver is on the object. While it is true, UpdateVolume
    /// disables the component at once.
    /// </summary>
    public bool dontControlVolume;
    public bool instantStop;
    public bool saveAudioState;

    /// <summary>
    /// True only while a fade duration exists and the volume has not yet reached its target.
    /// </summary>
    public bool IsFading { get { return HasFadeDuration && targetT != T; } }

    private bool HasFadeDuration { get { return fadeInDuration > 0 || fadeOutDuration > 0; } }

    private float T { get { return controlledAudioSource.Volume; } set { controlledAudioSource.Volume = value; } }

    private void Reset()
    {
        if (controlledAudioSource == null)
        {
            controlledAudioSource = GetComponent<ControlledAudioSource>();
        }
    }

    private void Awake()
    {
        // This script does not control the volume if there is another script on the same
        // object that animates it.
        if (controlledAudioSource == null)
        {
            controlledAudioSource = GetComponent<ControlledAudioSource>();
        }

        if (GetComponent<AudioSourceVolumePingable>() != null ||
            GetComponent<AudioSourceVolumeInterpolatee>() != null ||
            GetComponent<Fake3DAudioListener>() != null)
        {
            dontControlVolume = true;
        }
    }

    protected override void Start()
    {
        base.Start();
        // The target starts at the current volume, so the first Update finds nothing to do and
        // disables the component.
        targetT = T;

    }

    private void Update()
    {
        UpdateVolume();
    }

    private void UpdateVolume()
    {
        // Reaching the target disables the component, so Update stops running until a ping or
        // SetState enables it again.
        if (dontControlVolume || T == targetT && controlledAudioSource.Volume == T)
        {
            enabled = false;
            return;
        }

        // The rate is 1 / duration per unit time; for example, fadeInDuration 2 gives a speed of
        // 0.5.
        T = MathUtility.MoveTowards(T, targetT, FadeSpeed, Time.deltaTime);
        // Playback is stopped only after a fade reaches zero, and SetPlaying(false) skips the Stop
        // when isActive is false.
        if (T == 0.0f && targetT == 0.0f)
        {
            SetPlaying(false);
        }
    }

    private float FadeInSpeed { get { return 1.0f / fadeInDuration; } }
    private float FadeOutSpeed { get { return 1.0f / fadeOutDuration; } }

    /// <summary>
    /// Chosen each frame from the direction of travel: the in-speed when rising, the out-speed when
    /// falling.
    /// </summary>
    private float FadeSpeed { get { return targetT > T ? FadeInSpeed : FadeOutSpeed; } }

    #region Save/Load
    public override void SetState(ZaldeLix.State.IReader reader)
    {
        var boolReader = new BooleanReader(reader);
        // The target is restored only as 1 or 0, which covers the values pings assign.
        targetT = boolReader.Read() ? 1.0f : 0.0f;
        isActive = boolReader.Read();
        // This local shadows the component's enabled property. It is applied only at the end,
        // after any audio source state has been read.
        bool enabled = boolReader.Read();

        bool hasResetControlledAudioSource = false;

        // For an upgraded save whose reader's Limit count is 6 or less, the audio source state is
        // treated as absent and is not read, even with saveAudioState set.
        if (SaveUpgrader.SaveWasOutOfDate && (reader as LimitedMemoryStreamReader).Limit.Count <= 6 && saveAudioState == true)
        {
            hasResetControlledAudioSource = true;
        }

        if (saveAudioState && !hasResetControlledAudioSource)
        {
            controlledAudioSource.SetState(reader);
        }

        this.enabled = enabled;
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        var boolWriter = new BooleanWriter(writer);
        boolWriter.Write(targetT > 0.0f);
        boolWriter.Write(isActive);
        boolWriter.Write(enabled);
        // Closed before the audio source writes, so the packed booleans come ahead of its data, in
        // the order SetState reads them.
        boolWriter.Close();

        if (saveAudioState)
        {
            controlledAudioSource.GetState(writer);
        }
    }

    private void SetPlaying(bool playing)
    {
        if (!isActive)
        {
            return;
        }
        if (playing)
        {
            targetT = 1.0f;
            if (!dontControlVolume)
            {
                // A fade-in restarts from silence unless another component owns the volume.
                T = 0;
            }

            // Runs before Play. When dontControlVolume is set it disables the component; the
            // enabled = true below turns it back on, and the next Update disables it again.
            UpdateVolume();
            controlledAudioSource.Play();
            enabled = true;
        }
        else
        {
            controlledAudioSource.Stop();
        }
    }

    private void SetPlaying(int index)
    {
        if (!isActive)
        {
            return;
        }
        controlledAudioSource.Play(index);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Int:
            case PingParameterType.BoolExtra1:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                SetPlaying(true);
                break;
            case PingParameterType.Bool:
                if (parameter.boolParameter)
                {
                    SetPlaying(true);
                }
                else
                {
                    // Fades out only when a duration exists and this component owns the volume;
                    // the source keeps playing until UpdateVolume reaches 0.
                    if (HasFadeDuration && !instantStop && !dontControlVolume)
                    {
                        targetT = 0.0f;
                        enabled = true;
                    }
                    else
                    {
                        SetPlaying(false);
                    }
                }
                break;
            case PingParameterType.Int:
                // Unlike the bool path, this does not reset the volume to 0 first, so the fade
                // toward 1 continues from the current level.
                SetPlaying(parameter.intParameter);
                targetT = 1.0f;
                enabled = true;
                break;
            case PingParameterType.BoolExtra1:
                // Only flips the gate. targetT changes from bool-false or int pings still apply
                // while inactive, but Play and Stop are skipped.
                isActive = parameter.boolParameterExtra1;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    #endregion Save/Load

}
