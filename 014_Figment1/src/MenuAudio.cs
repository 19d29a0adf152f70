/*
 * Plays menu open and close sounds and adds or removes the matching audio mixer snapshot states
 * through the audio manager. Open plays the open sound, starts the ambient loop and adds one
 * snapshot. Both close states remove the snapshots and stop the loop, but only Close plays the
 * close sound.
 */
using UnityEngine;
using ZaldeLix.Audio;

public sealed class MenuAudio : MonoBehaviour {
    /// <summary>
    /// None has no case in UpdateAudioSnapshot, so passing it does nothing.
    /// </summary>
    public enum SnapshotState {
        None,
        Open = 1,
        Close = 2,
        CloseSilent = 3
    }

    [Header("Clips")]
    public ControlledAudioSource openSound;
    public ControlledAudioSource closeSound;
    public ControlledAudioSource ambientLoop;

    [Header("Snapshots")]
    public AudioMixerSnapshotState openMenuDefaultSnapshotState;
    public AudioMixerSnapshotState openMenuActionSnapshotState;

    public void UpdateAudioSnapshot(SnapshotState state) {
        switch (state) {
            case SnapshotState.Open:
                openSound.Play();
                ambientLoop.Play(0);

                // The action snapshot is used while in combat, and the default one otherwise.
                var snapshot = CombatManager.InCombat ? openMenuActionSnapshotState : openMenuDefaultSnapshotState;
                DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(snapshot);

                break;

            case SnapshotState.Close:
                closeSound.Play();
                RemoveOpenSnapshots();

                ambientLoop.Stop();

                break;

            case SnapshotState.CloseSilent:
                RemoveOpenSnapshots();

                ambientLoop.Stop();
                break;
        }
    }

    /// <summary>
    /// Both snapshots are removed because either one may have been added on open, depending on
    /// combat at that moment.
    /// </summary>
    private void RemoveOpenSnapshots() {
        DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(openMenuDefaultSnapshotState);
        DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(openMenuActionSnapshotState);
    }
}
