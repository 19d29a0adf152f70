/*
 * Drives the load screen as a singleton that follows SceneManager's state changes. When the
 * intermediate scene is ready, it picks and loads a world map, parents it under the canvas and
 * fades it in. When the target scene loads, the map plays its loading animation against the load
 * operation. When the target is ready, after a few frames the continue button appears and the map
 * waits for input. When the target starts, the map fades out, the load scene is unloaded and the
 * handler unsubscribes, and IsLoaded turns true only after the map's fade-in completes.
 */
using System;
using System.Threading.Tasks;
using ZaldeLix.Assets;
using InControl;
using LinqExtensions;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class LoadScreen : MonoBehaviour
{
	private const int DEFAULT_FADE_IN_WAIT_FRAMES = 8;
	
	private static LoadScreen instance;
	public static LoadScreen Instance
	{
		get
		{
			// Only logs when no instance exists; callers still receive null.
			if (instance == null)
			{
				Log.ErrorNoContext("LoadScreen instance is null. Has the loadscreen scene been offset? Did you start the game in a scene which isn't in the build?");
			}
			return instance;
		}
	}

	public static bool IsLoaded => instance != null && instance.isLoaded;
	
	private int fadeInWaitFrames;

	[Header("General")]
	public ControlledAudioSource backgroundMusic;
	public AudioMixerSnapshotState backgroundSnapshot;
	public TInterpolator backgroundMusicInterpolator;

	[Header("Maps")]
	public ExtendedCurve bezierAppearInterpolation;
	public float mapFadeInDuration;
	public System.Collections.Generic.List<WorldMap> maps;

	[Header("Button")]
	public LoadScreenContinueButton button;

	private LoadScreenMap map;
	private Action fadeInCallback;
	private Action interpolationDoneCallback;
	[SerializeField] private Transform canvas;

	private bool isLoaded;

	[Serializable]
	public struct WorldMap
	{
		public World world;
		public BundleReference reference;
	}

	private void Awake()
	{
		instance = this;
		fadeInCallback = null;
		SceneManager.OnStateChanged += HandleSceneStateChanged;
		// Runs once for the current state so a state reached before subscribing is not missed.
		HandleSceneStateChanged(SceneManager.State);
	}

	private void HandleSceneStateChanged(SceneManager.SceneState state)
	{
		
		switch (state)
		{
			case SceneManager.SceneState.IntermediateSceneReady:
				ActivateLoadScreen(SceneManager.CurrentSceneTransition);
				break;
			case SceneManager.SceneState.TargetSceneLoad:
				map.StartLoadingAnimation(SceneManager.CurrentSceneOperation);
				break;
			case SceneManager.SceneState.TargetSceneReady:
				LoadScreenDoneInternal();
				break;
			case SceneManager.SceneState.TargetSceneStart:
				map.FadeOut(SceneManager.UnloadLoadScene);
				SceneManager.OnStateChanged -= HandleSceneStateChanged;
				break;
		}
	}

	private void Start()
	{
		AudioListenerManager.EnsureExistence();
		backgroundMusic.IgnoreListenerPause = true;
		ScreenFadeManager.ScreenFader.FadeOut();
	}

	private async ValueTask<LoadScreenMap> GetMap(SceneManager.SceneTransition transition)
	{
		var origin = new SceneInformation(transition.From);
		var destination = new SceneInformation(transition.To);
		// The hub map is the fallback; a destination-world map is used only when leaving somewhere
		// other than the hub and the destination has a world.
		World toFind = World.Thehub;

		if (origin.world != World.Thehub &&
		    destination.world.HasValue)
		{
			foreach (var mapReference in maps)
			{
				if (destination._world == mapReference.world)
				{
					toFind = mapReference.world;
					break;
				}
			}
		}

		//Instantiate Map
		var map = Instantiate(
			await maps.FirstOrDefault(m => m.world == toFind).reference.LoadMainAsset<GameObject>());
		var mapTransform = (RectTransform) map.transform;
		mapTransform.SetParent(canvas, false);
		// Sibling index 0 draws the map first, behind the canvas's other children.
		mapTransform.SetSiblingIndex(0);

		var mapScript = map.GetComponent<LoadScreenMap>();
		mapScript.Initialize(origin, destination);

		return mapScript;
	}
	
	public static void FadeIn(Action animationCompleteCallback) => Instance.FadeInInternal(animationCompleteCallback);
	private void FadeInInternal(Action animationCompleteCallback)
	{
		fadeInCallback = animationCompleteCallback;
		map.FadeIn(fadeInCallback, mapFadeInDuration);
	}

	public async void ActivateLoadScreen(SceneManager.SceneTransition transition)
	{
		map = await Instance.GetMap(transition);

		FadeIn(() => isLoaded = true);
	}

	private void LoadScreenDoneInternal()
	{
		// The map counts down its wait frames before the button and loading indicator change, then
		// switches to waiting for user input.
		map.WaitFrames(() =>
		{
			button.Activate();
			
			PersistentUIManager.LoadingIndicator.DoFade(LoadingIndicator.Fade.ToTransparent);
			map.LoadScreenDone(null);
		});
	}

	public void DeactivateLoadScreen()
	{
		SceneManager.OnStateChanged -= HandleSceneStateChanged;

		if (map != null)
		{
			// map stays null if no load screen was activated, so only a loaded map is faded out.
			map.FadeOut(null);
		}
	}
	
	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	private void OnDestroy()
	{
		// Clears the static only when this is the registered instance, so destroying another copy
		// leaves it in place.
		if (instance == this)
		{
			instance = null;
		}
	}
}
