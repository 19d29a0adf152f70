/*
 * Wraps a Unity AudioSource so that it plays one clip at a time, chosen from a prioritized
 * collection, and reports its play state, position and volume. Awake builds the clip list and
 * hands it to a Sequence, which picks clips for the configured mode. Start registers this source
 * with DeprecatedAudioManager and may start playback. Play registers the chosen clip with the
 * manager before starting either this source or a disconnected copy, and Update unregisters it and
 * disables the component once playback ends. GetState and SetState save and restore the enabled
 * flag, the clip, the sequence position and the playback position, in a fixed order.
 */
using System;
using UnityEngine;
using I2.Loc;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using ZaldeLix.Audio;

[RequireComponent( typeof( AudioSource ) )]
public class ControlledAudioSource: MonoBehaviour, IIdentifiable
{
    [Tooltip( "The controlled audio source." )]
    public AudioSource cachedAudioSource = null;
    [HideInInspector]
    public bool hasMigratedAudioclip = false;

    //This function is executed when the component is added or reset in the inspector.
    void Reset()
    {
        cachedAudioSource = GetComponent<AudioSource>();
    }

    public int ClipCount
    {
        get
        {
            if( InternalClips == null )
            {
                return 0;
            }
            else
            {
                return InternalClips.Length;
            }
        }
    }

    public AudioClip this[ int index ]
    {
        get
        {
            // Indexes the combined list, so the last index may be the source's own clip appended
            // by InternalClips.
            return InternalClips[ index ].clip;
        }
    }

    public short identifier;

    [Tooltip( "Target audio clips to play" )]
    public PrioritizedAudioClipCollection prioritizedClips;
    PrioritizedAudioClip[] internalClips = null;
    private PrioritizedAudioClip[] InternalClips
    {
        get
        {
            // Outside play mode the list is rebuilt on every read, so inspector edits show up. In
            // play mode it is built once and kept, so later changes to the collection or to the
            // source's clip are not picked up.
            if( internalClips == null || !Application.isPlaying )
            {
                // Check if we have the clip
                bool clipInCollection = false;
                // A source with no clip has nothing to add, so it counts as found.
                if( cachedAudioSource.clip == null )
                {
                    clipInCollection = true;
                }
                else
                {
                    for( int index = 0; index < prioritizedClips.Length; ++index )
                    {
                        if( prioritizedClips[ index ].clip == cachedAudioSource.clip )
                        {
                            clipInCollection = true;
                            break;
                        }
                    }
                }
                // Clip is not missing, use the collection as it is.
                if( clipInCollection )
                {
                    // Shares the collection's array rather than copying it.
                    internalClips = prioritizedClips.collection;
                }
                else
                {
                    // Add audio source clip to collection
                    internalClips = new PrioritizedAudioClip[ prioritizedClips.Length + 1 ];
                    // With three collection clips and a source clip that is not among them, the
                    // list gets four entries, and the source clip sits at index 3 with priority 0.
                    for( int index = 0; index < prioritizedClips.Length; ++index )
                    {
                        internalClips[ index ] = prioritizedClips[ index ];
                    }
                    // Add audiosource clip at end
                    internalClips[ internalClips.Length-1 ] = new PrioritizedAudioClip( cachedAudioSource.clip, 0 );
                }
            }
            return internalClips;
        }
    }

    [Tooltip( "Play type" )]
    public SequenceMode sequence = SequenceMode.Random;

    [Tooltip( "Disconnect (Clone audio source at position) or play from audio source" )]
    public bool disconnectAudioSource = false;

    [Tooltip( "If true, the maximum volume of this audio source is its current volume. If false, the maximum volume is 1." )]
    public bool currentVolumeIsMaxVolume = false;

    [HideInInspector]
    public bool ignoreListenerPauseOnStart = false;

    /// <summary>
    /// Last clip assigned by Play. It changes only when the source's clip actually changes, and it
    /// is used for the priority check and for unregistering.
    /// </summary>
    PrioritizedAudioClip currentClip = null;
    protected bool wasPlaying = false;

    /// <summary>
    /// Runs only while enabled, which Play sets. Once playback has stopped, it disables the
    /// component and, if the previous frame was playing, unregisters the clip from the manager.
    /// </summary>
    protected virtual void Update()
    {
        if( !IsPlaying )
        {
            UpdateEnabled();
            if( wasPlaying )
            {
                DeprecatedAudioManager.UnRegisterPlaying( currentClip );
            }
        }

        // While TimeManager reports a pause, wasPlaying keeps its last value.
        if( !TimeManager.IsPaused )
        {
            wasPlaying = IsPlaying;
        }
    }

    /// <summary>
    /// Overridable hook, called from Update while nothing is playing.
    /// </summary>
    protected virtual void UpdateEnabled()
    {
        if( !IsPlaying )
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Built in Awake, so ClipsLength, GetClipIndex, Play and the state methods are valid only
    /// after Awake.
    /// </summary>
    protected Sequence<PrioritizedAudioClip> clipSequence;

    /// <summary>
    /// Scale between the public 0–1 Volume and the source's real volume. It is the source's
    /// starting volume when currentVolumeIsMaxVolume is set, and 1 otherwise.
    /// </summary>
    private float volumeFactor;

    public AudioSource CachedAudioSource
    {
        get
        {
            return cachedAudioSource;
        }
        set
        {
            cachedAudioSource = value;
        }
    }

    public int TimeSamples
    {
        get
        {
            if( cachedAudioSource.clip != null )
            {
                return cachedAudioSource.timeSamples;
            }
            else
            {
                // -1 means no clip is assigned.
                return -1;
            }
        }
        set
        {
            SetTimeSamples( value );
        }
    }

    int cachedTimeFrame;
    AudioClip cachedTimeAudioClip;
    double cachedTime;

    /// <summary>
    /// Computes SampleTime at most once per frame per clip, so repeated reads within one frame
    /// return the same value even though the audio has advanced.
    /// </summary>
    public double CachedTime
    {
        get
        {
            int frame = Time.frameCount;
            if( frame != cachedTimeFrame || cachedTimeAudioClip != Clip )
            {
                cachedTimeFrame = frame;
                cachedTimeAudioClip = Clip;
                cachedTime = SampleTime;
            }
            return cachedTime;
        }
    }

    public double SampleTime
    {
        get
        {
            if( Clip != null )
            {
                // Uses the clip's average seconds per sample. For example, a 2 s clip with 88200
                // samples gives 1/44100 s per sample, so timeSamples 22050 reads as 0.5.
                double secondsPerSample = Clip.length / (double)Clip.samples;
                return cachedAudioSource.timeSamples * secondsPerSample;
            }
            return -1;
        }
        set
        {
            if( Clip != null )
            {
                double samplesPerSecond = (double)Clip.samples / Clip.length;
                // Rounds to the nearest sample. Setting 0.5 on that same clip gives 22050. With no
                // clip the value is ignored.
                cachedAudioSource.timeSamples = (int)Math.Round( samplesPerSecond * value );
            }
        }
    }

    public short Identifier
    {
        get
        {
            return identifier;
        }
        set
        {
            identifier = value;
        }
    }

    public int ClipsLength
    {

        get
        {
            return clipSequence.Count;
        }

    }

    protected virtual void Awake()
    {
        // Order matters here: the source must be resolved before volumeFactor reads its volume and
        // before InternalClips reads its clip.
        if( cachedAudioSource == null )
        {
            cachedAudioSource = GetComponent<AudioSource>();
        }
        if( currentVolumeIsMaxVolume )
        {
            // A zero starting volume would make the Volume getter divide by zero, so float.Epsilon
            // is used instead. Volume then maps every setting to near silence.
            volumeFactor = CachedAudioSource.volume > 0 ? CachedAudioSource.volume : float.Epsilon;
        }
        else
        {
            volumeFactor = 1;
        }
        
        if( ignoreListenerPauseOnStart )
        {
            IgnoreListenerPause = true;
        }
        clipSequence = new Sequence<PrioritizedAudioClip>( InternalClips, sequence );
    }

    protected virtual void Start()
    {
        DeprecatedAudioManager.Register( this );
        // Workaround for the audio source bug if the clip is set on start
        if( cachedAudioSource.playOnAwake )
        {
            Play();
        }
        // Add priority change callback
        foreach( var prioritizedClip in prioritizedClips )
        {
            prioritizedClip.priorityChangedCallback = OnAudioClipPriorityChange;
        }
    }
    // Is this audio clip playing
    public bool IsPlayingClip( AudioClip clip )
    {
        return IsPlaying && Clip == clip;
    }
    // Is this indexed audio clip playing
    public bool IsPlayingClip( int index )
    {
        return IsPlaying && GetClipIndex() == index;
    }
    /// <summary>
    /// Any exception from the assignment is caught and logged, together with the object, the clip,
    /// the requested position and the clip length in samples, instead of propagating.
    /// </summary>
    protected virtual void SetTimeSamples( int timeSamples )
    {
        if( cachedAudioSource.clip != null )
        {
            try
            {
                cachedAudioSource.timeSamples = timeSamples;
            }
            catch( Exception exception )
            {
                string errorObjectName = cachedAudioSource != null ? cachedAudioSource.name : "Null";
                string errorClipName = cachedAudioSource != null && cachedAudioSource.clip != null ? cachedAudioSource.clip.name : "Null";
                string errorSamplesName = cachedAudioSource != null && cachedAudioSource.clip != null ? cachedAudioSource.clip.samples.ToString() : "Null";
                string errorTimeSample = timeSamples.ToString();
                this.Error( "Setting {0} with clip {1} to {2} of {3}", errorObjectName, errorClipName, errorTimeSample, errorSamplesName );
                this.Error( exception.Message );
            }
        }
    }
    public virtual void Play( PrioritizedAudioClip clip )
    {
        if( clip != null )
        {
            // When something is playing, a new clip that compares greater than the current one is
            // rejected. A null clip is ignored.
            if( IsPlaying && currentClip != null && clip > currentClip )
            {
                return; // Previous clip has priority, exit!
            }
        }
        else
        {
            return;
        }


        // Current playback is stopped and unregistered before the new clip is set.
        StopInternal();
        // The source's clip and currentClip change only when the clip differs, so replaying the
        // same clip keeps currentClip.
        if( cachedAudioSource.clip != clip.clip )
        {
            cachedAudioSource.clip = clip.clip;
            currentClip = clip;
            cachedAudioSource.timeSamples = 0;
        }
        // If the manager refuses the registration, nothing plays and enabled is left as it was,
        // but the position is still reset below.
        if( DeprecatedAudioManager.RegisterPlaying( clip ) )
        {
            if( disconnectAudioSource )
            {
                DeprecatedAudioManager.PlayOnce( CachedAudioSource );
            }
            else
            {
                cachedAudioSource.Play();
            }
            // Enabling the component lets Update watch for the end of playback.
            enabled = true;
        }
        // The position is reset to 0 after starting, so playback always begins at the start. This
        // is why SetState sets TimeSamples after calling Play.
        cachedAudioSource.timeSamples = 0;
    }

    /// <summary>
    /// Any priority change on the current clip stops it, whichever way the priority moved.
    /// </summary>
    private void OnAudioClipPriorityChange( PrioritizedAudioClip clip )
    {
        if( clip == currentClip )
        {
            Stop();
        }
    }

    public void Play( int index )
    {
        // ControlledAudioSourceClip checks IsInRange before calling this.
        var clip = clipSequence.Get( index, sequence );
        Play( clip );
    }
    public void Play()
    {
        var clip = clipSequence.Get( sequence );
        Play( clip );
    }
    public virtual void Stop()
    {
        StopInternal();
    }
    public virtual void StopInternal()
    {
        // Unregisters currentClip even when nothing is playing.
        DeprecatedAudioManager.UnRegisterPlaying( currentClip );
        cachedAudioSource.Stop();
    }
    public bool IsInRange( int clipIndex )
    {
        return clipSequence.IsInRange( clipIndex );
    }
    /// <summary>
    /// Paused is inferred: the source is not playing, but its position lies strictly between 0 and
    /// the clip's sample count. With no clip, both values are -1, giving Stopped. A clip halted at
    /// sample 0 or at its end also reads as Stopped.
    /// </summary>
    public PlayState PlayState
    {
        get
        {
            if( cachedAudioSource.isPlaying )
            {
                return PlayState.Playing;
            }
            int timeSamples = TimeSamples;
            if( timeSamples > 0 && timeSamples < ClipSamples )
            {
                return PlayState.Paused;
            }
            return PlayState.Stopped;
        }
    }

    public virtual bool IsPlaying
    {
        get
        {
            return PlayState == PlayState.Playing;
        }
    }

    public int ClipSamples
    {
        get
        {
            if( cachedAudioSource.clip != null )
            {
                return cachedAudioSource.clip.samples;
            }
            return -1;
        }
    }

    public float ClipLength
    {
        // Requires a clip on the source.
        get
        {
            return cachedAudioSource.clip.length;
        }
    }

    public bool PlayOnAwake
    {
        get
        {
            return cachedAudioSource.playOnAwake;
        }
    }

    public bool Loop
    {
        get
        {
            return cachedAudioSource.loop;
        }
    }

    /// <summary>
    /// The getter divides by volumeFactor; the setter clamps to 0–1 and then multiplies. With a
    /// starting volume of 0.5, setting Volume to 1 gives a source volume of 0.5, and reading it
    /// back gives 1.
    /// </summary>
    public float Volume
    {
        get
        {
            return cachedAudioSource.volume / volumeFactor;
        }
        set
        {
            cachedAudioSource.volume = Mathf.Clamp01( value ) * volumeFactor;
        }
    }

    public bool IgnoreListenerPause
    {
        get
        {
            return cachedAudioSource.ignoreListenerPause;
        }
        set
        {
            cachedAudioSource.ignoreListenerPause = value;
        }
    }

    public string ClipName
    {
        get
        {
            if( Clip != null )
            {
                return Clip.name;
            }
            else
            {
                return null;
            }
        }
    }

    public AudioClip Clip
    {
        get
        {
            if( cachedAudioSource != null )
            {
                return cachedAudioSource.clip;
            }
            else
            {
                return null;
            }
        }
    }


    /// <summary>
    /// Linear search that compares the source's clip with each sequence entry. It returns -1 when
    /// the source holds a clip outside the list.
    /// </summary>
    public int GetClipIndex()
    {
        for( int index = 0; index < clipSequence.Count; index++ )
        {
            if( cachedAudioSource.clip == clipSequence[ index ] )
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Writes, in order: the enabled flag, the clip index as a signed byte, the sequence index as a
    /// byte, then the playing flag only when the clip index is at least 0, and the sample position
    /// only when playing. SetState must read in exactly this order.
    /// </summary>
    public void GetState( IWriter writer )
    {
        writer.Write( enabled );
        // Save clip
        int clipIndex = GetClipIndex();
        writer.WriteSByte( clipIndex );
        // Save current sequencer clip index
        writer.WriteByte( clipSequence.Index );
        if( clipIndex >= 0 )
        {
            var isPlaying = IsPlaying;
            writer.Write( isPlaying );
            if( isPlaying )
            {
                writer.Write( TimeSamples );
            }
        }
    }

    public void SetState( IReader reader )
    {
        var enabled = reader.ReadBoolean();
        // Load clip
        var index = reader.ReadSByte();
        // Load current sequencer clip index
        clipSequence.Index = reader.ReadByte();
        // The playing flag is in the stream only when index is at least 0, and the short-circuit
        // leaves it unread otherwise, matching GetState.
        if( index >= 0 && reader.ReadBoolean() )
        {
            Play( index );
            // Applied after Play because Play resets the position to 0. The saved enabled flag is
            // not applied on this path.
            TimeSamples = reader.ReadInt32();
        }
        else
        {
            Stop();
            // this.enabled is needed because the local named enabled hides the component property.
            this.enabled = enabled;
        }
    }


    public override string ToString()
    {
        // Outside play mode this falls back to the default description.
        if( Application.isPlaying )
        {
            var value = IgnoreListenerPause ? "(Ignoring AudioListener) " : "";
            if( cachedAudioSource.mute )
            {
                value += "Muted";
            }
            else if( IsPlaying )
            {
                value += string.Format( "Playing: {0} (Volume: {1})", cachedAudioSource.clip, cachedAudioSource.volume );
            }
            else
            {
                value += "Stopped";
            }

            if( AudioListener.pause )
            {
                value += " [AudioListener is paused!]";
            }
            return value;
        }
        return base.ToString();

    }
}
