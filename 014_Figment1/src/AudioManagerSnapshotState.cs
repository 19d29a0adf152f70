/// <summary>
/// The mixer snapshot set the audio manager is in.
/// </summary>
public enum AudioManagerSnapshotState
{
    Idle,
    Action,
}
