/*
 * ControlledAudioSource that registers with DialogueManager and drives subtitles and talking
 * animation on playback. actorOwner picks the talking animator: player, companion, or none for
 * Default.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SubtitledAudioSource : ControlledAudioSource {
    public enum ActorOwner {
        Default,
        Player,
        Companion
    }

    public ActorOwner actorOwner;
    public float priority;

    public TalkingAnimator TalkAnimator {
        get {
            switch(actorOwner) {
                case ActorOwner.Player: return PlayerManager.Talk;
                case ActorOwner.Companion: return CompanionManager.Talk;
                default: return null;
            }
        }
    }

    protected override void Start() {
        base.Start();
        DialogueManager.Register(this);
    }

    public override void Play(PrioritizedAudioClip clip) {
        // The previous subtitle is stopped before playback switches clips. A new subtitle is shown
        // only when the source reports a clip name.
        DialogueManager.StopSubtitle(this);
        base.Play(clip);

        if (ClipName != null) {
            DialogueManager.PlaySubtitle(this);
        }

        if (TalkAnimator != null) {
            TalkAnimator.RegisterPlaying(this);
        }
    }
}
