/// <summary>
/// Photo booth steps numbered in order: inactive, camera, waiting for screenshot, sharing, waiting
/// for sharing, and done.
/// </summary>
public enum PhotoBoothState
{
    Inactive = 0,
    CameraMode = 1,
    WaitingForScreenshot = 2,
    SharingMode = 3,
    WaitingForSharing = 4,
    DoneSharing = 5,
}
