/*
 * Runs the boot splash. Start switches to menu input, forces a 60 fps movie environment that
 * OnDestroy restores, and queues splash images named in version metadata. Update waits 60 frames
 * before acting on each state: images play in turn, then the video, then the exit fade. The video
 * ending or erroring, or a skip press, moves to Exit. FadeOut either loads the next scene directly
 * or, when OnComplete is set, first hands control to that handler with a continuation that fades
 * again and loads.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Versioning;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using SceneManager = SceneManager;
using Version = ZaldeLix.Versioning.Version;

public sealed class SplashScreen : MonoBehaviour
{
	[Header("Next Scene")]
	public SplashScreenSceneLoad sceneLoad = SplashScreenSceneLoad.GetDefault();
	
	[Header("Retail Demo Scene")]
	public SplashScreenSceneLoad retaildemoSceneLoad = SplashScreenSceneLoad.GetDefault();
	
	[Header("Options")]
	public bool canSkip = true;
	
	public VideoPlayer player;
	public TInterpolator fadeAudio;
	public CanvasGroupFader fadeFromLaunch;
	public ScreenFader.Settings fadeSettings = null;
	public Action<Action> OnComplete;

	/// <summary>
	/// A stack, so images play in reverse of their order among the children.
	/// </summary>
	private Stack<SplashImage> splashImagesInternal = new Stack<SplashImage>();
	
	[ZaldeLix.Utility.EnumFlag]
	public InputSet activeInputSet = InputSet.Menu; 

	private const int MOVIE_TARGET_FPS = 60;
	private const int WAIT_FRAMES = 60;

	private Rect ScreenRect {
		get {
			return new Rect(0f, 0f, Screen.width, Screen.height);
		}
	}

	private int framesWaited = 0;
	private bool movieEnvironmentSet;
	private bool skipping;
	private int originTargetFramerate;
	private int originCaptureFramerate;
	private int originVSyncCount;

	private WaitState waitState = WaitState.Video;
	private SplashImage[] splashImages;

	private void Start () {
		InputManager.ActivateInputSet(InputManager.MenuInputSet);
		SetupMovieEnvironment();
		AddSplashImages();

		SetWaitState(WaitState.Images);

		ZaldeLix.BedLog.Log($"player == {player != null}");
		// The player is replaced by an instantiated copy; if that copy lacks a VideoPlayer, the
		// splash is skipped straight to NextScene.
		player = Instantiate(player.gameObject).GetComponent<VideoPlayer>();

		if (player == null) {
			NextScene();
			return;
		}
	}

	private void AddSplashImages () {
		splashImages = gameObject.GetComponentsInChildren<SplashImage>(true);

		foreach(SplashImage si in splashImages) {
			// Only children whose name is a metadata key are queued; a float value for that key
			// overrides the hold time.
			if(Version.Metadata.ContainsKey(si.name)) {
				if(Version.Metadata.TryGetValue(si.name, out float waitTime))
					si.holdTime = waitTime;
				splashImagesInternal.Push(si);
			}
		}

	}

	private void PlayMovie () {
		fadeFromLaunch.FadeIn();

		if (player == null) {
			return;
		}

		player.targetCamera = GetComponent<Camera>();
		player.isLooping = false;
		// Error and end both lead to Exit, which itself waits another 60 frames before fading out.
		player.errorReceived += (s, m) => SetWaitState(WaitState.Exit);
		player.loopPointReached += (s) => SetWaitState(WaitState.Exit);
		player.Play();
	}

	private void OnDestroy () {
		if (movieEnvironmentSet) {
			Application.targetFrameRate = originTargetFramerate;
			Time.captureFramerate = originCaptureFramerate;
			QualitySettings.vSyncCount = originVSyncCount;
		}
	}

	private void SetupMovieEnvironment () {
		originTargetFramerate = Application.targetFrameRate;
		originCaptureFramerate = Time.captureFramerate;
		originVSyncCount = QualitySettings.vSyncCount;

		Application.targetFrameRate = MOVIE_TARGET_FPS;
		Time.captureFramerate = MOVIE_TARGET_FPS;
		QualitySettings.vSyncCount = 0;

		movieEnvironmentSet = true;
	}

	private void Update () {
		// Each load runs its own pending work, such as a scene restart.
		sceneLoad.Update();
		retaildemoSceneLoad.Update();
		// The counter stops at WAIT_FRAMES and the state action fires exactly when it is reached.
		// Skip input is read only after that, and the skipping flag keeps it to once.
		if (framesWaited < WAIT_FRAMES)
		{
			framesWaited++;
			if (framesWaited == WAIT_FRAMES) {
				switch (waitState) {
					case WaitState.Video:
						PlayMovie();
						break;
					case WaitState.Images:
						PlayNextSplashScreen();
						break;
					case WaitState.Exit:
						FadeOut();
						break;
				}
			}
		} else if (player != null && !skipping && GetSkip()) {
			if (!player.isPlaying) {
				// A skip while the movie isn't playing uses a shorter half-second fade.
				fadeSettings.fadeOutDuration = 0.5f;
			}
			SetWaitState(WaitState.Exit);
			skipping = true;
		}

	}

	private void PlayNextSplashScreen () {
		if (skipping) {
			return;
		}
		if(splashImagesInternal.Count > 0) {
			// Each image's fade-out calls back here, chaining the images; once the stack is empty
			// the state moves to Video.
			splashImagesInternal.Pop().Activate(PlayNextSplashScreen);
		} else {
			SetWaitState(WaitState.Video);
		}
	}

	/// <summary>
	/// Every state change restarts the 60-frame wait.
	/// </summary>
	private void SetWaitState (WaitState state) {
		this.waitState = state;
		this.framesWaited = 0;
	}

	public void FadeOut () {
		fadeAudio.SetTarget(0f);

		if(OnComplete != null) {
			fadeSettings.showLoadingText = false;
			ScreenFadeManager.ScreenFader.FadeOut(fadeSettings, () => OnComplete(OnPostComplete));
		} else {
			ScreenFadeManager.ScreenFader.FadeOut(fadeSettings, NextScene);
		}
	}

    public void NextScene()
    {
	    // The retail demo path clears save memory before loading its own target.
	    if (Version.Metadata.ContainsKey("RetailDemo"))
	    {
		    SaveManager.Instance.ClearMemory();
		    retaildemoSceneLoad.Load();
	    }
	    else
	    {
		    sceneLoad.Load();
	    }
    }

	private void OnPostComplete () {
		fadeSettings.showLoadingText = true;
		// Clearing OnComplete makes any later FadeOut go directly to NextScene.
		OnComplete = null;
		fadeSettings.showLoadingText = true;
		ScreenFadeManager.ScreenFader.FadeOut(fadeSettings, NextScene);
	}

	private bool GetSkip()
	{
		return canSkip && InputManager.AnyInputButton;
	}

	private enum WaitState
	{
		Video,
		Images,
		Exit
	}
}
