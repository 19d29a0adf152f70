/*
 * Connects the game to the launcher's news interface. Initialize builds the Tags set from version
 * metadata and a remote setting, stores the server path, and derives the culture and audio volumes
 * from the saved configuration. Awake takes over the SplashScreen's completion handler when
 * version metadata holds the activation key. The first splash completion then shows the news and
 * holds the next-level callback until ReturnToGame resumes it. Update turns menu presses into
 * Navigate events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using ZaldeLix;
using ZaldeLix.Versioning;
using Brivono.Launcher;
using UnityEngine;
using Version = ZaldeLix.Versioning.Version;
using Figment.IAP;

internal class FigmentLauncherBridge : MonoBehaviour, ILauncherBridge {
	[ReadOnly, SerializeField] private string activationKey = "BrivonoLauncher";
	public HashSet<string> Tags { get; } = new HashSet<string>();
	public bool IsLauncherEnabled => Tags.Contains(activationKey);

	/// <summary>
	/// A handler added after activation has already happened is invoked at once, so a late
	/// subscriber still sees the news activation.
	/// </summary>
	public event Action ActivateNews {
		add {
			activateNews += value;
			if (hasInvokedActivate && value != null) {
				value();
			}
		}
		remove => activateNews -= value;
	}
	private Action activateNews;

	/// <summary>
	/// If no takeover happened, nextLevelCallback is null and only the input flag is cleared.
	/// </summary>
	public void ReturnToGame() {
		InputManager.BrivonoNewsActive = false;
		nextLevelCallback?.Invoke();
	}
	
	private bool awaken;
	private bool hasInvokedActivate;
	private Action nextLevelCallback;
	private SplashScreen splashScreen;
	
	#region Interface Implementations
	public CultureInfo Language { get; private set; }
	public string ServerPath { get; private set; }
	public AudioVolumes AudioVolumes { get; private set; }
	public event Action<InputNavigation> Navigate;
	public ILinkParser LinkParser => new FigmentLauncherLinkParser();

	/// <summary>
	/// Awake is called directly so the splash takeover is set up even if Initialize runs before
	/// Unity's Awake; the awaken flag turns the second call into a no-op.
	/// </summary>
	public async Task<ILauncherBridge> Initialize() {
		Awake();

		var remoteSetting = await RemoteSetting.Create("brivono-launcher-path", "brivono-launcher-tags", "http://storage.launcher.example/v2");

		// Local metadata tags go in first and remote tags are unioned after; being a set, a tag
		// from both sources appears once, and either source can enable IsLauncherEnabled.
		SetLocalTags(Tags);
		Tags.UnionWith(remoteSetting.Tags);
		
		ServerPath = remoteSetting.ServerPath;
		
		var saveData = SaveManager.Configuration;
		
		// The saved language is stored as a number and cast to the Language enum before mapping.
		Language = FigmentLanguageToCulture((Language) saveData.Language);
		// Each channel is scaled by master volume, e.g. music 0.5 with master 0.8 gives 0.4.
		AudioVolumes = new AudioVolumes {
			Music = saveData.VolumeMusic * saveData.VolumeMaster,
			Sfx = saveData.VolumeSFX * saveData.VolumeMaster
		};

		return this;
	}

	/// <summary>
	/// A key is added when its value reads as a string, or as a bool that is true; a key read only
	/// as false is skipped.
	/// </summary>
	private void SetLocalTags(HashSet<string> tags) {
		foreach (var key in Version.Metadata.Lookup.Keys) {
			if (Version.Metadata.TryGetValue(key, out string str)) {
				tags.Add(key);
			} else if (Version.Metadata.TryGetValue(key, out bool boolVal) && boolVal) {
				tags.Add(key);
			}
		}
	}
	
	#endregion
	
	private void Awake() {
		
		if (awaken) {
			return;
		}

		awaken = true;
		splashScreen = FindObjectOfType<SplashScreen>();

		if (splashScreen == null) {
			return;
		}

		// Without the key, OnComplete stays unset, so SplashScreen.FadeOut goes straight to
		// NextScene.
		if (!Version.Metadata.ContainsKey(activationKey)) {
			return;
		}

		splashScreen.OnComplete = SplashScreenTakeover;
	}

	/// <summary>
	/// The news is shown only on the first completion and only when IAPManager does not disable the
	/// launcher; every other case continues to the next level at once.
	/// </summary>
	private void SplashScreenTakeover(Action nextLevelCallback) {
		if (!hasInvokedActivate && !IAPManager.LauncherDisabled) {
			this.nextLevelCallback = nextLevelCallback;
			InputManager.BrivonoNewsActive = true;
			activateNews?.Invoke();
			hasInvokedActivate = true;
		} else {
			nextLevelCallback?.Invoke();
		}
	}

	/// <summary>
	/// Each action is checked on its own, so several Navigate events can fire in one frame.
	/// </summary>
	private void Update() {
		if (InputManager.MenuAction.Left.WasPressed) {
			Navigate?.Invoke(InputNavigation.Left);
		} 
		
		if (InputManager.MenuAction.Right.WasPressed) {
			Navigate?.Invoke(InputNavigation.Right);
		} 
		
		if (InputManager.MenuAction.Down.WasPressed) {
			Navigate?.Invoke(InputNavigation.Down);
		} 
		
		if (InputManager.MenuAction.Up.WasPressed) {
			Navigate?.Invoke(InputNavigation.Up);
		} 
		
		if (InputManager.MenuAction.Select.WasPressed) {
			Navigate?.Invoke(InputNavigation.Select);
		}
		
		if (InputManager.MenuAction.Back.WasPressed) {
			Navigate?.Invoke(InputNavigation.Back);
		}
	}

	/// <summary>
	/// Unlisted languages, English included, fall to "en"; if creating a culture throws, the
	/// installed UI culture is used instead.
	/// </summary>
	private CultureInfo FigmentLanguageToCulture(Language lang) {
		try {
			switch (lang) {
				case global::Language.Danish:            return CultureInfo.GetCultureInfo("da");
				case global::Language.French:            return CultureInfo.GetCultureInfo("fr");
				case global::Language.Italian:           return CultureInfo.GetCultureInfo("it");
				case global::Language.German:            return CultureInfo.GetCultureInfo("de");
				case global::Language.Spanish:           return CultureInfo.GetCultureInfo("es");
				case global::Language.Arabic:            return CultureInfo.GetCultureInfo("ar");
				case global::Language.Japanese:          return CultureInfo.GetCultureInfo("ja");
				case global::Language.Korean:            return CultureInfo.GetCultureInfo("ko");
				case global::Language.Polish:            return CultureInfo.GetCultureInfo("pl");
				case global::Language.Portuguese:        return CultureInfo.GetCultureInfo("pt");
				case global::Language.Russian:           return CultureInfo.GetCultureInfo("ru");
				case global::Language.ChineseSimplified: return CultureInfo.GetCultureInfo("zh-Hans");
				case global::Language.ChineseTraditional:return CultureInfo.GetCultureInfo("zh-Hant");
				case global::Language.Turkish:           return CultureInfo.GetCultureInfo("tr");
				case global::Language.Ukrainian:         return CultureInfo.GetCultureInfo("uk");
				case global::Language.Indonesian:        return CultureInfo.GetCultureInfo("id");
				case global::Language.Malay:             return CultureInfo.GetCultureInfo("ms");
				case global::Language.Farsi:             return CultureInfo.GetCultureInfo("fa");
				default:                                 return CultureInfo.GetCultureInfo("en");
			}
		} catch (Exception) {
			BedLog.Log("Couldn't establish language... Defaulting to UI culture");
			return CultureInfo.InstalledUICulture; //Default to UI culture
		}
	}
}
