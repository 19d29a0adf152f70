using System;
using UnityEngine;

/// <summary>
/// A reference to a controlled audio source or one of its clips.
/// </summary>
[Serializable]
public sealed class ControlledAudioSourceClip
{
    public ControlledAudioSource audioSource;

    /// <summary>
    /// 0 means the whole source; n above 0 selects clip n-1.
    /// </summary>
    public int index;

    /// <summary>
    /// Determines whether the referenced audio source or clip is currently playing.
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            if( audioSource == null )
            {
                return false;
            }
            if( UseClip )
            {
                return audioSource.IsPlayingClip( ClipIndex );
            }
            return audioSource.IsPlaying;
        }
    }

    private bool UseClip
    {
        get
        {
            return index > 0;
        }
    }

    private int ClipIndex
    {
        get
        {
            return index - 1;
        }
    }

    /// <summary>
    /// Play the reference audio source or clip.
    /// </summary>
    public void Play()
    {
        if( audioSource != null )
        {
            if( UseClip )
            {
                if ( audioSource.IsInRange( ClipIndex ) )
                {
                    audioSource.Play( ClipIndex );
                }
                else
                {
                    // Out-of-range indices are logged and nothing plays.
                    Debug.LogErrorFormat( "Cannot play index {0} of {1}.", ClipIndex, audioSource.name );
                }
            }
            else
            {
                audioSource.Play();
            }
        }
    }

    /// <summary>
    /// Sets the volume before calling Play.
    /// </summary>
    /// <param name="volume">Volume to be set to the audio source.</param>
    public void SetVolumeAndPlay( float volume )
    {
        if( audioSource != null )
        {
            audioSource.Volume = volume;
            Play();
        }
    }

    /// <summary>
    /// Stops the referenced audio source if it's playing. 
    /// </summary>
    /// <param name="stopOnlyIfPlaying">Stops the audio source only if its playing.</param>
    /// <returns>Returns <value>true</value> if stopped else <value>false</value>.</returns>
    public bool Stop( bool stopOnlyIfPlaying = true )
    {
        // Unlike Play, this does not check audioSource for null; with stopOnlyIfPlaying true a
        // null source reads as not playing and nothing is called.
        if( !stopOnlyIfPlaying || IsPlaying )
        {
            audioSource.Stop();
            return true;
        }
        return false;
    }
}

public static class ControlledAudioSourceClipExtensions
{
    public static void SafePlay( this ControlledAudioSourceClip clip )
    {
        if( clip != null && clip.audioSource != null )
        {
            clip.Play();
        }
    }

    public static void SafeSetVolumeAndPlay( this ControlledAudioSourceClip clip, float volume )
    {
        if( clip != null && clip.audioSource != null )
        {
            clip.SetVolumeAndPlay( volume );
        }
    }

    public static bool SafeIsPlaying( this ControlledAudioSourceClip clip )
    {
        if( clip != null )
        {
            return clip.IsPlaying;
        }
        return false;
    }

    /// <summary>
    /// A null audioSource can still throw here when stopOnlyIfPlaying is false.
    /// </summary>
    public static bool SafeStop( this ControlledAudioSourceClip clip )
    {
        if( clip != null )
        {
            return clip.Stop();
        }
        return false;
    }

    public static float SafeCurrentClipLength( this ControlledAudioSourceClip clip )
    {
        if( clip != null && clip.audioSource != null )
        {
            return clip.audioSource.ClipLength;
        }
        // A missing clip or source gives a length of 0.
        return 0;
    }
}
