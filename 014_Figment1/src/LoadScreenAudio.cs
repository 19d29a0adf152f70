/*
 * Plays the load screen's ambient audio from Start and switches background music with scene
 * states. When the intermediate scene starts loading, it plays the track indexed by the
 * destination world and applies the load-screen mixer snapshot. When the target scene starts, it
 * moves the music interpolator toward 0 and removes the snapshot.
 */
using UnityEngine;
using ZaldeLix.Audio;

public sealed class LoadScreenAudio : MonoBehaviour
{
    public AudioMixerSnapshotState loadScreenAudioSnapshot;
    public ControlledAudioSource backgroundAudio;
    public TInterpolator backgroundAudioInterpolator;
    public ControlledAudioSource ambientAudio;

    private void Start()
    {
        AudioListenerManager.EnsureExistence();

        ambientAudio.Play();
        
        SceneManager.OnStateChanged += HandleSceneStateChange;
        HandleSceneStateChange(SceneManager.State);
    }

    private void HandleSceneStateChange(SceneManager.SceneState sceneState)
    {
        switch (sceneState)
        {
            case SceneManager.SceneState.IntermediateSceneLoad:
                PlayBackgroundMusic(SceneManager.CurrentSceneTransition.To.ToWorld());
                break;
            case SceneManager.SceneState.TargetSceneStart:
                StopBackgroundMusic();
                break;
        }
    }

    public void PlayBackgroundMusic(World world)
    {
        // The track index is the world enum's integer value.
        backgroundAudio.Play((int) world);
        backgroundAudioInterpolator.SetT(1);
        DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(loadScreenAudioSnapshot);
    }

    public void StopBackgroundMusic()
    {
        backgroundAudioInterpolator.SetTarget(0);
        DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(loadScreenAudioSnapshot);
    }
}
