// The Unity player's part for the game's scripts (the Unity engine itself can't be had): it runs the
// [RuntimeInitializeOnLoadMethod] methods of Assembly-CSharp in Unity's order, creates the boot scene's objects
// (and the data four manager prefabs hold) and runs the stand-in's player loop for a number of frames or until
// Application.Quit.
// usage: UnityPlayer [frames] [the game's own switches: -load <entry point> -newgameloadscreen cheats -noachievements ...]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Brivono.Launcher;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using ZaldeLix.Assets;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class UnityPlayer
{
	public const int DefaultFrames = 600;

	// The switches after the frame count reach the game through Environment.GetCommandLineArgs, as in a player build.
	public static int Main(string[] args)
	{
		int frames = args.Length > 0 && int.TryParse(args[0], out int n) ? n : DefaultFrames;
		Console.WriteLine($"UnityPlayer: {Application.productName}, data in {Application.persistentDataPath}");
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"UnityPlayer: frame {Time.frameCount}: scene {scene.name} loaded ({mode})");
		int ran = Run(frames);
		Console.WriteLine($"UnityPlayer: ran {ran} frames{(ran < frames ? " (Application.Quit)" : "")}, exit code {Application.ExitCode}");
		return Application.ExitCode;
	}

	// Boots the game as the player does and runs up to `frames` frames; then quits as the player does when it closes
	// (OnApplicationQuit, Application.quitting). Returns the number of frames run.
	public static int Run(int frames)
	{
		PlayerLoopRunner.Install();
		// The game keeps its settings and saves under the user's documents folder, which .NET on Linux reports only if it exists.
		Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
		Activate(PlaceManagers());
		foreach (var when in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
			RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
			RunInitializers(when);
		CreateBootScene();
		RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
		int ran = 0;
		for (var clock = Stopwatch.StartNew(); ran < frames && !PlayerLoopRunner.QuitRequested; ran++)
		{
			PlayerLoopRunner.RunFrame();
			// Frames are paced as a player with vsync paces them: Application.targetFrameRate a second, else 60.
			var due = TimeSpan.FromSeconds((ran + 1) / (double)(Application.targetFrameRate > 0 ? Application.targetFrameRate : 60));
			if (due > clock.Elapsed) Thread.Sleep(due - clock.Elapsed);
		}
		Application.Quit();
		return ran;
	}

	static void RunInitializers(RuntimeInitializeLoadType when)
	{
		var methods = typeof(Initialize).Assembly.GetTypes()
			.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			.Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && a.loadType == when && m.GetParameters().Length == 0);
		foreach (var m in methods)
		{
			try { m.Invoke(null, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}

	// Four managers work only with their prefab's data: the screen fader's ScreenFader, the input manager's input module,
	// touch manager and touch controls, the persistent UI's monitor and indicators, and the scene manager's scene list
	// (from the Resources "Scenes" assets). They are in place before the game starts, where EnsureExistence finds them
	// (asset initializers may ask for them before the first scene).
	public static GameObject[] PlaceManagers()
	{
		var input = Inactive("InputManager", typeof(InControl.InControlInputModule), typeof(InControl.TouchManager), typeof(InputManager));
		var inputManager = input.GetComponent<InputManager>();
		inputManager.touchManager = input.GetComponent<InControl.TouchManager>();
		inputManager.touchObjects = new GameObject("TouchControls");
		inputManager.touchObjects.transform.SetParent(input.transform, false);
		var ui = Inactive("PersistentUIManager", typeof(PersistentUIManager));
		foreach (var part in new[] { typeof(Tayx.Graphy.GraphyManager), typeof(LoadingIndicator), typeof(SavingIndicator) })
			Inactive(part.Name, typeof(TInterpolator), part).transform.SetParent(ui.transform, false);
		var saving = ui.GetComponentInChildren<SavingIndicator>(true);
		saving.interpolator = saving.GetComponent<TInterpolator>();
		saving.gameObject.SetActive(true);
		ui.GetComponentInChildren<LoadingIndicator>(true).gameObject.SetActive(true);
		var fader = Inactive("ScreenFadeManager", typeof(RawImage), typeof(ScreenFader), typeof(ScreenFadeManager));
		var scenes = Inactive("SceneManager", typeof(SceneManager));
		var sceneManager = scenes.GetComponent<SceneManager>();
		sceneManager.sceneMappings = Resources.LoadAll<TextAsset>("Scenes").Select(SceneMappingFrom).ToArray();
		SceneMapping Mapping(SceneIdentifier id) => sceneManager.sceneMappings.FirstOrDefault(m => m.Name == id.ToString());
		sceneManager.splashScreen = Mapping(SceneIdentifier.BrivonoSplash);
		sceneManager.loadScreen = Mapping(SceneIdentifier.LoadScreen);
		sceneManager.mainMenu = Mapping(SceneIdentifier.MainMenu);
		return new[] { input, ui, fader, scenes };
	}

	// The boot scene: its objects with their inspector values.
	static void CreateBootScene()
	{
		var splashObject = Inactive("SplashScreen", typeof(Camera), typeof(TInterpolator), typeof(CanvasGroup), typeof(CanvasGroupFader),
			typeof(SceneLoaderPingable), typeof(CommandLineArgsToScene), typeof(SplashScreen));
		var movie = Inactive("Movie", typeof(VideoPlayer));
		movie.GetComponent<VideoPlayer>().url = "Splash.mp4";
		movie.transform.SetParent(splashObject.transform, false);
		var splash = splashObject.GetComponent<SplashScreen>();
		var loader = splashObject.GetComponent<SceneLoaderPingable>();
		splash.player = movie.GetComponent<VideoPlayer>();
		splash.fadeAudio = splashObject.GetComponent<TInterpolator>();
		splash.fadeFromLaunch = splashObject.GetComponent<CanvasGroupFader>();
		splash.fadeFromLaunch.canvasGroup = splashObject.GetComponent<CanvasGroup>();
		loader.sceneLoad.scene = SceneIdentifier.MainMenu;   // the splash leads to the main menu unless -load names another
		splash.sceneLoad = loader.sceneLoad;   // the load the command line sets is the one the splash starts
		splashObject.GetComponent<CommandLineArgsToScene>().sceneLoader = loader;

		var launcher = Inactive("BrivonoLauncher", typeof(LauncherController));
		var boot = Inactive("Initialize", typeof(Initialize));

		movie.SetActive(true);
		Activate(splashObject, launcher, boot);
	}

	public static void Activate(params GameObject[] objects)
	{
		foreach (var go in objects)
		{
			foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(true)) FillSerialized(c, 0);
			go.SetActive(true);
		}
	}

	static GameObject Inactive(string name, params Type[] components)
	{
		var go = new GameObject(name);
		go.SetActive(false);
		foreach (var t in components) go.AddComponent(t);
		return go;
	}

	// A scene's SceneMapping asset: its serialized fields (scene name, metadata) from the JSON text.
	static SceneMapping SceneMappingFrom(TextAsset asset)
	{
		var mapping = new SceneMapping(asset.name, null);
		JsonUtility.FromJsonOverwrite(asset.text, mapping);
		return mapping;
	}

	// Unity's deserializer never leaves a serialized field of a [Serializable] class or an array null in a scene object:
	// fill those the inspector would show as defaults.
	static void FillSerialized(object target, int depth)
	{
		for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				var ft = f.FieldType;
				if (f.GetValue(target) != null || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
				if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
				else if (depth < 4 && ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(ft)
					&& !typeof(Delegate).IsAssignableFrom(ft) && (ft.IsGenericType ? ft.GetGenericTypeDefinition() == typeof(List<>) : ft.Assembly != typeof(object).Assembly))
				{
					var value = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is { } ctor
						? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(ft);
					FillSerialized(value, depth + 1);
					f.SetValue(target, value);
				}
			}
	}
}
