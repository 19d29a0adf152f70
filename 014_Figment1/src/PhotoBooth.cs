/*
 * Runs the photo-booth flow. The open input pauses the game, shows the camera overlay, starts
 * ambience audio and raises `PhotoBoothActivated`. Taking a shot first animates the overlay out.
 * When that interpolator settles, a coroutine captures the screen with the in-game UI off. The
 * saved PNG is then loaded back as a preview and the share menu is shown. Sharing passes the saved
 * file to `NativeShare`. Closing reverses the pause, audio and menus and raises the event with
 * false. The file is deleted when the application quits.
 */
using ZaldeLix.Utility;
using ZaldeLix.Utility.Screenshot;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using ZaldeLix.Audio;

/// <summary>
/// The class used in a singleton to handle a photo booth interface, where the user can send screencaps. Use with NativeShare in ZaldeLix.
/// </summary>
public class PhotoBooth : MonoBehaviour
{
    private bool waitingForSharing = false;
    private bool cameraMode = false;

    public bool IsActive { get; private set; } = false;

    [SerializeField]
    private TInterpolator backgroundBlurInterpolator;
    [SerializeField]
    private TInterpolator cameraInterpolator;
    [SerializeField]
    private TInterpolator sharemenuInterpolator;

    [SerializeField]
    private RectTransform screenShotContainer;

    [SerializeField]
    private RawImage previewImage;

    [SerializeField]
    private GameObject ScreenShotCamera;
    [SerializeField]
    private GameObject ShareMenu;

    [SerializeField]
    private AudioMixerSnapshotState idleSnapshot;

    [SerializeField]
    private AudioMixerSnapshotState actionSnapshot;

    [SerializeField]
    private ControlledAudioSource ambienceLoop;
    private ScreenshotFileResult screenshotFileResult;

    /// <summary>
    /// Forwards subscriptions to the `SafeAction` below rather than a compiler-generated delegate
    /// field.
    /// </summary>
    public event Action<bool> PhotoBoothActivated
    {
        add
        {
            photoBoothActivated.Subscribe(value);
        }
        remove
        {
            photoBoothActivated.Unsubscribe(value);
        }
    }

    private SafeAction<bool> photoBoothActivated = new SafeAction<bool>();
    
    private void Start()
    {
        backgroundBlurInterpolator.SetTarget(0);
        cameraInterpolator.SetT(0);
        sharemenuInterpolator.SetT(0);
    }

    private void Update()
    {
        // Polled every frame, independent of whether the booth is already open.
        if (InputManager.MenuAction.OpenPhotoBooth.WasPressed)
        {
            OpenBooth();
        }
    }

    public void OpenBooth()
    {
        TimeManager.Instance.PauseGame();
        IsActive = true;
        cameraMode = true;
        cameraInterpolator.SetTarget(1);
        ToggleAudio(true);
        photoBoothActivated.Invoke(true);
    }

    public void CloseBooth()
    {
        ToggleAudio(false);
        TimeManager.Instance.UnPauseGame();
        IsActive = false;
        ResetShareScreen();
        cameraInterpolator.SetTarget(0);
        photoBoothActivated.Invoke(false);
    }

    public void ReturnToCamera()
    {
        ResetShareScreen();
        cameraInterpolator.SetTarget(1);
        cameraMode = true;
    }

    private void ResetShareScreen()
    {
        waitingForSharing = false;
        backgroundBlurInterpolator.SetTarget(0);
        sharemenuInterpolator.SetTarget(0);
    }

    public void TakeScreenShot()
    {
        // `cameraMode` blocks a second capture until `OpenBooth` or `ReturnToCamera` sets it
        // again.
        if (cameraMode)
        {
            cameraMode = false;
            // The handler is attached before the target changes so the settling state is not
            // missed. It removes itself after the first end state, so there is one capture per
            // shot.
            cameraInterpolator.OnStateChanged += OnCameraInterpolatorFinished;
            cameraInterpolator.SetTarget(0);
        }
    }

    private void OnCameraInterpolatorFinished(TInterpolator interpolator, TInterpolatorState state)
    {
        // Either end state counts, because the interpolator may already be at its target.
        if(state == TInterpolatorState.BackwardsReached || state == TInterpolatorState.ForwardReached)
        {
            SaveScreenshot(OnScreenShotSaved);
            cameraInterpolator.OnStateChanged -= OnCameraInterpolatorFinished;
        }
    }

    public void ShareScreeShot()
    {
        waitingForSharing = true;

        var shareFile = new NativeShare();
        shareFile.AddFile(screenshotFileResult.FileName);
        shareFile.Share();
    }

    private bool waitingForScreenshot = false;
    private Action screenshotDoneCallback;

    private void OnScreenShotSaved()
    {
        Debug.Log("DoneSavingPhoto");
        sharemenuInterpolator.SetTarget(1);
        backgroundBlurInterpolator.SetTarget(1);
        // The preview is loaded from the saved file, and `LoadImage` resizes the 2x2 placeholder
        // texture to the PNG's real dimensions.
        var data = File.ReadAllBytes(screenshotFileResult.FileName);

        Texture2D tex = new Texture2D(2, 2);

        tex.LoadImage(data);

        previewImage.texture = tex;

        var aspect = (float)tex.width / (float)tex.height;
        
        // Keeps the container height and sets width to height times aspect. For example, a
        // 1920x1080 shot in a container 300 high gives a width of about 533.
        screenShotContainer.sizeDelta = screenShotContainer.sizeDelta.ReplaceX(screenShotContainer.sizeDelta.y * aspect);
    }

    private void OnApplicationQuit()
    {
        // No file exists if no shot was taken, hence the null check.
        if (screenshotFileResult != null && File.Exists(screenshotFileResult.FileName))
        {
            File.Delete(screenshotFileResult.FileName);
        }
    }
    
    private void ToggleAudio(bool active)
    {
        if (active)
        {
            ambienceLoop.Play();
            // The snapshot is chosen by combat state when the booth opens.
            AudioMixerSnapshotState state = CombatManager.InCombat ? actionSnapshot : idleSnapshot;
            DeprecatedAudioManager.Instance.AddAudioMixerSnapshotState(state);
        }
        else
        {
            ambienceLoop.Stop();
            // Both snapshots are removed on close, because combat state may have changed since
            // opening.
            DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(idleSnapshot);
            DeprecatedAudioManager.Instance.RemoveAudioMixerSnapshotState(actionSnapshot);
        }
    }

    private ScreenshotFileResult currentFileResult;
    
    public void SaveScreenshot(Action screenshotSavedCallback)
    {
        Updater.RunCoroutine(TakeScreenShot(screenshotSavedCallback));
    }

    private IEnumerator TakeScreenShot(Action screenShotTakenCallback)
    {
        // The UI is disabled, then one frame passes so the capture excludes the in-game UI. It is
        // re-enabled after the capture.
        IngameUIManager.UIEnabled = false;
        yield return null;
        // Stores the result in `screenshotFileResult`, which the preview, share and quit code
        // read, and yields that same object to the coroutine runner.
        yield return screenshotFileResult = Screenshot.CaptureMobileScreenshotPngFile("screenshot.png", 1);
        Debug.Log("Screenshot taken");
        IngameUIManager.UIEnabled = true;
        screenShotTakenCallback?.Invoke();
    }
}
