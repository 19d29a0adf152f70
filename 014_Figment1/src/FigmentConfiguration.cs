/*
 * Builds every game setting as a typed ValueStore. Each store is keyed by its own property name,
 * gets a default from a small getter, and is bound to local, roaming or session storage. The
 * constructor must run InitializeValues before InitializeLookup, because the lookup reads the
 * finished properties through reflection. If the order were reversed, every store would be
 * registered as null. GetConfig then finds a store by name, ignoring case. Setup also hooks the
 * remote-settings completion event and asks for a refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using ZaldeLix;
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using UnityEngine;

#nullable enable

public sealed class FigmentConfiguration
{
	private static string LowGraphicsDefaultsRemoteKey = "default_low_graphics_devices";

	private float GetDefaultOverscan()
	{
		return 3f;
	}

	/// <summary>
	/// Sorts the supported modes by width, then height, then refresh rate, and takes the last one,
	/// which is the largest. For example, given 1920x1080@60 and 2560x1440@60, it returns
	/// 2560x1440. If the list is null or empty, it falls back to the current resolution.
	/// </summary>
	private Resolution GetNativeResolution()
	{
		Resolution[] resolutions = Screen.resolutions;
		if (resolutions == null || resolutions.Length == 0)
		{
			return Screen.currentResolution;
		}
		return (from r in resolutions
			orderby r.width, r.height, r.refreshRate
			select r).LastOrDefault();
	}

	/// <summary>
	/// If the version metadata has this key, Simplified Chinese is returned whatever the device
	/// language is. Otherwise Danish maps to English, and any language not listed, including
	/// Unknown, also falls back to English.
	/// </summary>
	private Language GetSystemLanguage()
	{
		if (ZaldeLix.Versioning.Version.Metadata.HasKey("dazzle"))
		{
			return global::Language.ChineseSimplified;
		}
		switch (Application.systemLanguage)
		{
		case SystemLanguage.Danish:
		case SystemLanguage.English:
			return global::Language.English;
		case SystemLanguage.Chinese:
		case SystemLanguage.ChineseSimplified:
			return global::Language.ChineseSimplified;
		case SystemLanguage.ChineseTraditional:
			return global::Language.ChineseTraditional;
		case SystemLanguage.Arabic:
			return global::Language.Arabic;
		case SystemLanguage.Indonesian:
			return global::Language.Indonesian;
		case SystemLanguage.French:
			return global::Language.French;
		case SystemLanguage.German:
			return global::Language.German;
		case SystemLanguage.Italian:
			return global::Language.Italian;
		case SystemLanguage.Japanese:
			return global::Language.Japanese;
		case SystemLanguage.Korean:
			return global::Language.Korean;
		case SystemLanguage.Polish:
			return global::Language.Polish;
		case SystemLanguage.Portuguese:
			return global::Language.Portuguese;
		case SystemLanguage.Russian:
			return global::Language.Russian;
		case SystemLanguage.Spanish:
			return global::Language.Spanish;
		case SystemLanguage.Turkish:
			return global::Language.Turkish;
		case SystemLanguage.Ukrainian:
			return global::Language.Ukrainian;
		case SystemLanguage.Unknown:
		default:
			return global::Language.English;
		}
	}

	private Language GetAndroidSystemLanguage()
	{
		return global::Language.English;
	}

	private Language GetStadiaSystemLanguage()
	{
		return global::Language.English;
	}

	/// <summary>
	/// An explicit LowViolence flag in the version metadata wins. Without it, the result is true
	/// only when the resolved language is Simplified or Traditional Chinese, and that includes the
	/// metadata-forced Chinese case from GetSystemLanguage.
	/// </summary>
	private bool GetLowViolenceDefaults()
	{
		if (ZaldeLix.Versioning.Version.Metadata.TryGetValue<bool>("LowViolence", out var value))
		{
			return value;
		}
		return GetSystemLanguage() switch
		{
			global::Language.ChineseSimplified => true, 
			global::Language.ChineseTraditional => true, 
			_ => false, 
		};
	}

	private bool GetPowerSaveModeDefault()
	{
		return false;
	}

	private float GetGraphicsQualityDefaults()
	{
		return 2f;
	}

	private void RemoteSettingsUpdated(bool wasUpdatedFromServer, bool settingsChanged, int serverResponse)
	{
	}

	private bool GetVsync()
	{
		return true;
	}

	/// <summary>
	/// The default is true only when the process was started with the -perfmon argument.
	/// </summary>
	private bool GetPerformangeMonitorDefault()
	{
		return CommandLineArgumentUtility.ContainsArgument("-perfmon");
	}

	private bool GetAntiAliasingDefaults()
	{
		return true;
	}

	private float GetTargetFrameRate()
	{
		return 0f;
	}

	private bool GetHighQualityDarkness()
	{
		return true;
	}

	private bool GetDefaultLowQualityMode()
	{
		return false;
	}

	private bool GetDefaultNoProjectorMode()
	{
		return false;
	}

	private bool GetBloomDefaults()
	{
		return true;
	}

	/// <summary>
	/// Returns the name of the member that the lambda reads, so each store's key always matches its
	/// property name. Renaming a property therefore changes the key passed to its store. A lambda
	/// whose body is not a plain member access throws InvalidCastException.
	/// </summary>
	private string GetName<T>(Expression<Func<T>> expr)
	{
		return ((MemberExpression)expr.Body).Member.Name;
	}

	public enum AspectRatio
	{
		Aspect4_3,
		Aspect16_10,
		Aspect16_9,
		Aspect21_9,
		Other
	}

	public enum ControllerMovementType
	{
		LStick,
		RStick,
		DPad
	}

	public enum TextureQualityType
	{
		Full,
		Half,
		Quarter
	}

	public ValueStore<ControllerMovementType> ControllerMovement { get; set; }

	public ValueStore<float> VibrationLevel { get; set; }

	public ValueStore<int> MaxQueuedFrames { get; set; }

	public ValueStore<bool> FullScreen { get; set; }

	public ValueStore<bool> AntiAliasing { get; set; }

	public ValueStore<bool> Vsync { get; set; }

	public ValueStore<bool> Bloom { get; set; }

	public ValueStore<bool> CheatPerformanceMonitor { get; set; }

	public ValueStore<bool> HighQualityDarkness { get; set; }

	public ValueStore<bool> LowViolence { get; set; }

	public ValueStore<float> GraphicsQuality { get; set; }

	public ValueStore<bool> PowerSavingMode { get; set; }

	public ValueStore<float> TargetFrameRate { get; set; }

	public ValueStore<float> Brightness { get; set; }

	public ValueStore<string> Resolution { get; set; }

	public ValueStore<TextureQualityType> TextureQuality { get; set; }

	public ValueStore<float> OverscanSafeZone { get; set; }

	public ValueStore<float> VolumeMaster { get; set; }

	public ValueStore<float> VolumeMusic { get; set; }

	public ValueStore<float> VolumeDialogue { get; set; }

	public ValueStore<float> VolumeSFX { get; set; }

	public ValueStore<Language> Language { get; set; }

	public ValueStore<bool> SubtitlesSongs { get; set; }

	public ValueStore<bool> SubtitlesDialogue { get; set; }

	public ValueStore<bool> SubtitlesClosedCaptions { get; set; }

	public ValueStore<bool> ScreenshotShowUI { get; set; }

	public ValueStore<bool> ScreenshotShowVignette { get; set; }

	public ValueStore<float> ScreenshotResolutionMultiplier { get; set; }

	public ValueStore<bool> DragJoystick { get; set; }

	public ValueStore<bool> MirrorControls { get; set; }

	public ValueStore<bool> CheatItemsActive { get; set; }

	public ValueStore<bool> CheatsTeleport { get; set; }

	public ValueStore<bool> CheatPiper { get; set; }

	public ValueStore<bool> CheatInvulnerability { get; set; }

	public ValueStore<bool> LowQualityDarknessWaves { get; set; }

	public ValueStore<bool> NoProjectorMode { get; set; }

	public ValueStore<string> GameActionSet { get; set; }

	private bool CheatsTeleportDefault => false;

	private bool graphicsQualityDefaultsUpdated = false;

	/// <summary>
	/// The lookup ignores case, so "volumemaster" and "VolumeMaster" resolve to the same store.
	/// </summary>
	private Dictionary<string, IValueStore> configLookup = new Dictionary<string, IValueStore>(StringComparer.OrdinalIgnoreCase);

	private RemoteSettingsStorage remoteSettingsStorage = new RemoteSettingsStorage();

	/// <summary>
	/// InitializeLookup has to come second; see the ordering rule for the class.
	/// </summary>
	public FigmentConfiguration()
	{
		InitializeValues();
		InitializeLookup();
	}

	/// <summary>
	/// The cast gives null both when the name is unknown and when T doesn't exactly match the
	/// stored type. For example, GetConfig&lt;int&gt;("VolumeMaster") returns null because that
	/// store holds a float.
	/// </summary>
	public ValueStore<T>? GetConfig<T>(string name)
	{
		return GetConfig(name) as ValueStore<T>;
	}

	public IValueStore? GetConfig(string name)
	{
		// When the name is missing, TryGetValue sets value to null, and null is what gets
		// returned.
		configLookup.TryGetValue(name, out var value);
		return value;
	}

	private void InitializeValues()
	{
		// Controller, vibration, language, subtitle and action-set settings go to roaming storage.
		// Display, audio, screenshot and touch settings go to local storage. Cheats and the
		// performance monitor go to SessionStorage.
		Storage localStorage = PersistenceManager.LocalStorage;
		Storage roamingStorage = PersistenceManager.RoamingStorage;
		ControllerMovement = new ValueStore<ControllerMovementType>(GetName(() => ControllerMovement), ControllerMovementType.LStick, roamingStorage);
		VibrationLevel = new ValueStore<float>(GetName(() => VibrationLevel), 1f, roamingStorage);
		// The default is the largest resolution the display reports, wrapped in ResolutionWrapper.
		Resolution = new ValueStore<string>(GetName(() => Resolution), new ResolutionWrapper(GetNativeResolution()), localStorage);
		TextureQuality = new ValueStore<TextureQualityType>(GetName(() => TextureQuality), TextureQualityType.Full, localStorage);
		MaxQueuedFrames = new ValueStore<int>(GetName(() => MaxQueuedFrames), 2, localStorage);
		FullScreen = new ValueStore<bool>(GetName(() => FullScreen), defaultValue: true, localStorage);
		AntiAliasing = new ValueStore<bool>(GetName(() => AntiAliasing), GetAntiAliasingDefaults(), localStorage);
		Vsync = new ValueStore<bool>(GetName(() => Vsync), GetVsync(), localStorage);
		HighQualityDarkness = new ValueStore<bool>(GetName(() => HighQualityDarkness), GetHighQualityDarkness(), localStorage);
		LowViolence = new ValueStore<bool>(GetName(() => LowViolence), GetLowViolenceDefaults(), localStorage);
		// Only this store passes writeDefaults false.
		GraphicsQuality = new ValueStore<float>(GetName(() => GraphicsQuality), GetGraphicsQualityDefaults(), localStorage, writeDefaults: false);
		PowerSavingMode = new ValueStore<bool>(GetName(() => PowerSavingMode), GetPowerSaveModeDefault(), localStorage);
		Bloom = new ValueStore<bool>(GetName(() => Bloom), GetBloomDefaults(), localStorage);
		TargetFrameRate = new ValueStore<float>(GetName(() => TargetFrameRate), GetTargetFrameRate(), localStorage);
		Brightness = new ValueStore<float>(GetName(() => Brightness), 1f, localStorage);
		OverscanSafeZone = new ValueStore<float>(GetName(() => OverscanSafeZone), GetDefaultOverscan(), localStorage);
		VolumeMaster = new ValueStore<float>(GetName(() => VolumeMaster), 1f, localStorage);
		VolumeMusic = new ValueStore<float>(GetName(() => VolumeMusic), 1f, localStorage);
		VolumeDialogue = new ValueStore<float>(GetName(() => VolumeDialogue), 1f, localStorage);
		VolumeSFX = new ValueStore<float>(GetName(() => VolumeSFX), 1f, localStorage);
		Language = new ValueStore<Language>(GetName(() => Language), GetSystemLanguage(), roamingStorage);
		SubtitlesSongs = new ValueStore<bool>(GetName(() => SubtitlesSongs), defaultValue: true, roamingStorage);
		SubtitlesDialogue = new ValueStore<bool>(GetName(() => SubtitlesDialogue), defaultValue: true, roamingStorage);
		SubtitlesClosedCaptions = new ValueStore<bool>(GetName(() => SubtitlesClosedCaptions), defaultValue: false, roamingStorage);
		ScreenshotShowUI = new ValueStore<bool>(GetName(() => ScreenshotShowUI), defaultValue: false, localStorage);
		ScreenshotShowVignette = new ValueStore<bool>(GetName(() => ScreenshotShowVignette), defaultValue: true, localStorage);
		ScreenshotResolutionMultiplier = new ValueStore<float>(GetName(() => ScreenshotResolutionMultiplier), 2f, localStorage);
		GameActionSet = new ValueStore<string>(GetName(() => GameActionSet), "DEFAULTS", roamingStorage);
		DragJoystick = new ValueStore<bool>(GetName(() => DragJoystick), defaultValue: false, localStorage);
		MirrorControls = new ValueStore<bool>(GetName(() => MirrorControls), defaultValue: false, localStorage);
		// All five session-stored flags start from their defaults here, so the performance monitor
		// starts on only when the -perfmon argument is present.
		CheatsTeleport = new ValueStore<bool>(GetName(() => CheatsTeleport), CheatsTeleportDefault, SessionStorage.Instance);
		CheatItemsActive = new ValueStore<bool>(GetName(() => CheatItemsActive), defaultValue: false, SessionStorage.Instance);
		CheatPiper = new ValueStore<bool>(GetName(() => CheatPiper), defaultValue: false, SessionStorage.Instance);
		CheatInvulnerability = new ValueStore<bool>(GetName(() => CheatInvulnerability), defaultValue: false, SessionStorage.Instance);
		CheatPerformanceMonitor = new ValueStore<bool>(GetName(() => CheatPerformanceMonitor), GetPerformangeMonitorDefault(), SessionStorage.Instance);
		LowQualityDarknessWaves = new ValueStore<bool>(GetName(() => LowQualityDarknessWaves), GetDefaultLowQualityMode(), localStorage);
		NoProjectorMode = new ValueStore<bool>(GetName(() => NoProjectorMode), GetDefaultNoProjectorMode(), localStorage);
		// The handler is attached before ForceUpdate, so a completion raised by this refresh
		// reaches it.
		RemoteSettings.Completed += RemoteSettingsUpdated;
		RemoteSettings.ForceUpdate();
	}

	private void InitializeLookup()
	{
		BedLog.Log(this, "Initializing Configuration");
		// Only public properties whose type implements IValueStore are registered. Add would throw
		// on a duplicate name, so no two such properties may differ only by case.
		PropertyInfo[] properties = typeof(FigmentConfiguration).GetProperties();
		foreach (PropertyInfo propertyInfo in properties)
		{
			if (typeof(IValueStore).IsAssignableFrom(propertyInfo.PropertyType))
			{
				IValueStore valueStore = (IValueStore)propertyInfo.GetValue(this, null);
				configLookup.Add(propertyInfo.Name, valueStore);
				// A null store is still added to the lookup, but only non-null stores whose value
				// differs from their default get logged.
				if (valueStore != null && valueStore.DiffersFromDefaultValue)
				{
					BedLog.Log(this, valueStore);
				}
			}
		}
	}
}
