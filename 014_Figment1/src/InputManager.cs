/*
 * A single Unity component serves the rest of the game as the central input hub. It works out
 * whether the player last used keyboard and mouse, a gamepad or touch. From that it drives cursor
 * visibility, touch overlay visibility, the game and menu action enable flags, a clamped movement
 * vector and timed controller vibrations. The instance is found or created lazily through
 * EnsureExistence, or claimed in Start, and Initialize then subscribes to saved configuration
 * values and InControl device events. After that, Update runs the cursor, device, movement,
 * binding type, vibration and touch steps in a fixed order each frame, and static events re-expose
 * private SafeAction fields on the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZaldeLix;
using ZaldeLix.Persistence;
using ZaldeLix.Utility;
using InControl;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using Cursor = UnityEngine.Cursor;
using Input = UnityEngine.Input;
using ZaldeLix.LegacyManagers;

public sealed class InputManager : MonoBehaviour
{
	/// <summary>
	/// Only Visible or Hidden is ever passed to MouseStateChanged, by the MouseActive setter.
	/// </summary>
	public enum MouseState
	{
		None,
		Hidden,
		Visible
	}

	/// <summary>
	/// Raised with Attached or Detached from the InControl attach and detach handlers.
	/// </summary>
	public enum DeviceAttachmentState
	{
		None,
		Attached,
		Detached
	}

	public Texture2D cursorTexture;
	public Vector2 cursorHotSpot;

	public TouchManager touchManager;
	public GameObject touchObjects;

	/// <summary>
	/// Used when no known device is found at start, when the last gamepad is removed, and when
	/// keyboard or mouse input takes over.
	/// </summary>
	public const BindingSourceType FALLBACK_BINDINGSOURCETYPE = BindingSourceType.KeyBindingSource;
	/// <summary>
	/// A saved GameActionSet equal to this text, compared ignoring case, resets the game actions
	/// instead of loading bindings.
	/// </summary>
	public const string DEFAULT_INPUTS = "DEFAULTS";

	public static KeyboardLayout KeyboardLayout { get; private set; }

	public static InputSet MenuInputSet { get { return InputSet.Menu; } }
	public static InputSet GameInputSet { get { return InputSet.Game; } }

	private static InputManager instance;
	/// <summary>
	/// Set while an asynchronous creation is pending, so that further EnsureExistence calls do not
	/// start a second one.
	/// </summary>
	private static bool creatingInstance;
	/// <summary>
	/// Accessing this may start creation, but it does not wait for it, so it can return null until
	/// an awaited creation finishes.
	/// </summary>
	public static InputManager Instance
	{
		get
		{
			EnsureExistence();
			return instance;
		}
	}
	/// <summary>
	/// Reads and writes the touch manager's flag directly, separately from the private touchEnabled
	/// field that SetTouchActive keeps.
	/// </summary>
	public static bool TouchEnabled { get { return InputManager.Instance.touchManager.controlsEnabled; } set { InputManager.Instance.touchManager.controlsEnabled = value; } }

	private const float MINIMUM_AXIS_VALUE = 0.001f;
	/// <summary>
	/// This is the square of MINIMUM_AXIS_VALUE (0.001 squared is 0.000001), for comparisons
	/// against squared magnitudes.
	/// </summary>
	private const float MINIMUM_SQUARE_AXIS_VALUE = 0.000001f;

	public Action<KeyboardLayout> OnKeyboardLayoutChanged;

	/// <summary>
	/// Adding a handler forces the manager into existence through Instance. Removing checks
	/// HasInstance first, so unsubscribing never creates one.
	/// </summary>
	public static event Action<Vibration, float> OnVibration
	{
		add { Instance.onVibration.Subscribe(value); }
		remove { if (HasInstance) Instance.onVibration.Unsubscribe(value); }
	}

	public static event Action<InputDevice, DeviceAttachmentState> InputDeviceAttachmentStateChanged
	{
		add { Instance.inputDeviceAttachmentStateChanged.Subscribe(value); }
		remove { if (HasInstance) Instance.inputDeviceAttachmentStateChanged.Unsubscribe(value); }
	}

	public static event Action<InputDevice> InputDeviceChanged
	{
		add { Instance.inputDeviceChanged.Subscribe(value); }
		remove { if (HasInstance) Instance.inputDeviceChanged.Unsubscribe(value); }
	}

	public static event Action<BindingSourceType> BindingSourceTypeChanged
	{
		add { Instance.bindingSourceTypeChanged.Subscribe(value); }
		remove { if (HasInstance) Instance.bindingSourceTypeChanged.Unsubscribe(value); }
	}

	public static event Action<MouseState> MouseStateChanged
	{
		add { Instance.mouseStateChanged.Subscribe(value); }
		remove { if (HasInstance) Instance.mouseStateChanged.Unsubscribe(value); }
	}

	public static event Action<DeviceOrientation> DeviceOrientationChanged
	{
		add { Instance.deviceOrientationChanged.Subscribe(value); }
		remove { if (HasInstance) Instance.deviceOrientationChanged.Unsubscribe(value); }
	}
	public static bool HasInstance { get { return instance != null; } }

	private SafeAction<MouseState> mouseStateChanged = new SafeAction<MouseState>();
	private SafeAction<BindingSourceType> bindingSourceTypeChanged = new SafeAction<BindingSourceType>();
	private SafeAction<InputDevice> inputDeviceChanged = new SafeAction<InputDevice>();
	private SafeAction<InputDevice, DeviceAttachmentState> inputDeviceAttachmentStateChanged = new SafeAction<InputDevice, DeviceAttachmentState>();
	private SafeAction<Vibration, float> onVibration = new SafeAction<Vibration, float>();
	private SafeAction<DeviceOrientation> deviceOrientationChanged = new SafeAction<DeviceOrientation>();

	public static int PS4PadID { get; set; }

	/// <summary>
	/// The requested visibility is overridden before it reaches the cursor. Off desktop it is
	/// always hidden. Unless BrivonoNewsActive is set, the teleport cheat or an in-game overlay
	/// forces it visible, and a scene change or unpaused gameplay outside menus forces it hidden.
	/// </summary>
	public static bool MouseActive { get { return Cursor.visible; } set
		{
			if (SystemInfo.deviceType != DeviceType.Desktop)
				value = false;
			else if (!BrivonoNewsActive)
			{
				if (SaveManager.Configuration.CheatsTeleport || IngameOverLayActive)
					value = true;
				else if (SceneManager.IsChangingScene || (!SceneManager.IsMenu && !TimeManager.IsPaused))
					value = false;
			}

			// The cursor is set and the event is raised on every assignment, even when visibility
			// does not change. UpdateMouseCursor avoids redundant calls by assigning only on
			// change.
			Cursor.visible = value;
			MouseState state = value ? MouseState.Visible : MouseState.Hidden;
			// This uses Instance, so callers must assign the instance first. Both Initialize
			// callers do so before setting MouseActive.
			Instance.mouseStateChanged.Invoke(state);
		} }

	public static InputDevice InputDevice { get { return Instance.inputDevice; } }
	public static ReadOnlyCollection<InputDevice> Devices { get { return InControl.InputManager.Devices; } }

	public static bool AnyInputButton
	{
		get
		{
			EnsureExistence();
			return AnyKeyIsPressed || AnyMouseButtonWasPressed || AnyDeviceButtonWasPressed;
		}
	}
	/// <summary>
	/// This checks the right, middle and left buttons through MouseBindingSource.ButtonIsPressed;
	/// other mouse buttons are not considered.
	/// </summary>
	public static bool AnyMouseButtonWasPressed
	{
		get
		{
			EnsureExistence();
			return MouseBindingSource.ButtonIsPressed(Mouse.RightButton) || MouseBindingSource.ButtonIsPressed(Mouse.MiddleButton) || MouseBindingSource.ButtonIsPressed(Mouse.LeftButton);
		}
	}
	public static bool AnyKeyIsPressed { get { return InControl.InputManager.AnyKeyIsPressed; } }
	public static bool AnyDeviceButtonWasPressed
	{
		get
		{
			ReadOnlyCollection<InputDevice> devices = InControl.InputManager.Devices;
			if (devices == null)
				return false;

			for (int i = 0; i < devices.Count; i++)
			{
				InputDevice device = devices[i];

				// Touch devices are skipped, so devices listed after them are still checked.
				if (device is TouchInputDevice)
					continue;

				// The DPad test reads the current value rather than a press edge, so a d-pad held
				// off centre keeps this true on every frame.
				if (device.CommandWasPressed || device.AnyButtonWasPressed || device.Direction.HasChanged || device.DPad.Value != Vector2Utility.zero)
					return true;
			}
			return false;
		}
	}
	public static InputAction GameAction { get { return Instance.gameAction; } }
	public static MenuAction MenuAction { get { return Instance.menuAction; } }
	public static EditorAction EditorAction { get { return Instance.editorAction; } }
	public bool Initialized { get; private set; }

	/// <summary>
	/// Touch controls are only shown when a player exists, the in-game UI exists and its pause menu
	/// is closed.
	/// </summary>
	private bool TouchAllowed { get { return PlayerManager.PlayerManagerAndPlayerExists && (IngameUIManager.Exists && !IngameUIManager.PauseMenu.IsActive); } }

	/// <summary>
	/// These three values are recomputed each frame by UpdatePrimaryVelocity and exposed through
	/// the static Primary* properties.
	/// </summary>
	private bool primaryVelocityActive;
	private Vector3 primaryVelocity;
	private float primaryVelocityMagnitude;
	/// <summary>
	/// Holds the last value given to SetTouchActive. While it is true, UpdateTouch keeps
	/// touchObjects in step with TouchAllowed.
	/// </summary>
	private bool touchEnabled;

	/// <summary>
	/// This starts as keyboard and is changed by device attach or detach and by
	/// UpdateLastActiveBindingType.
	/// </summary>
	private BindingSourceType lastBindingSourceType = BindingSourceType.KeyBindingSource;

	private InputDevice inputDevice;
	private ValueStore<float> vibrationConfig;
	/// <summary>
	/// A flag set, read bitwise by UpdateInputSets to enable the game and menu actions.
	/// </summary>
	[EnumFlag]
	public InputSet inputSet;
	private InputAction gameAction;
	private MenuAction menuAction;
	private EditorAction editorAction;
	private ValueStore<string> gameActionConfig;
	private ValueStore<bool> fullScreen;
	private InControlInputModule inputModule;

	private Dictionary<TouchControlType, ITouchControlNonAlloc> touchControls;
	private DeviceOrientation currentDeviceOrientation;

	/// <summary>
	/// Holds the timed vibrations still playing. UpdateVibrations advances them and removes each
	/// one once its duration has passed.
	/// </summary>
	private List<VibrationWrapper> vibrations = new List<VibrationWrapper>(8);

	/// <summary>
	/// Equality compares only the vibration and its duration, ignoring start time and direction. A
	/// Stop request can therefore remove a playing entry without knowing when it started.
	/// </summary>
	public struct VibrationWrapper : IEquatable<VibrationWrapper>
	{
		public Vibration vibration;
		public float duration;
		public float startTime;
		public PlayDirection direction;

		public VibrationWrapper(Vibration vibration, float duration, PlayDirection direction)
		{
			this.vibration = vibration;
			this.duration = duration;
			// Unscaled time keeps the playback length the same when the time scale is changed or
			// set to zero by pausing.
			this.startTime = Time.unscaledTime;
			this.direction = direction;
		}

		public bool Equals(VibrationWrapper other)
		{
			return vibration == other.vibration && duration == other.duration;
		}
	}

	public static void EnsureExistence()
	{
		if (instance != null || creatingInstance)
			return;

		InstantiateManagerAsync();
	}

	/// <summary>
	/// An InputManager already in the scene is assigned without waiting. Otherwise one is awaited
	/// from ManagerManager, and the finally block clears the pending flag even if creation throws,
	/// so a later call can try again.
	/// </summary>
	private static async void InstantiateManagerAsync()
	{
		InputManager manager = FindObjectOfType<InputManager>();
		if (manager == null)
		{
			creatingInstance = true;
			try
			{
				manager = await ManagerManager.CreateManager<InputManager>();
			}
			finally
			{
				creatingInstance = false;
			}
		}

		instance = manager;
		manager.Initialize();
	}

	/// <summary>
	/// The steps run in order because they depend on each other. The instance is assigned before
	/// MouseActive raises its event, and the actions are built before UpdateInputSets and the saved
	/// bindings use GameAction. Initialized is set last, so SetTouchActive ignores calls until
	/// setup is complete.
	/// </summary>
	private void Initialize()
	{
		Cursor.SetCursor(cursorTexture, cursorHotSpot, CursorMode.Auto);
		touchManager.enabled = true;
		touchManager.controlsEnabled = true;
		touchEnabled = true;
		inputModule = GetComponent<InControlInputModule>();
		MouseActive = false;

		fullScreen = SaveManager.Configuration.FullScreen;
		fullScreen.OnValueChanged += HandleFullScreenConfigChange;
		// The current saved full-screen value is applied once here, because the subscription above
		// only reacts to later changes.
		HandleFullScreenConfigChange(fullScreen);

		transform.parent = ManagerRoot.PersistentRoot;

		vibrationConfig = SaveManager.Configuration.VibrationLevel;
		vibrationConfig.OnValueChanged += HandleVibrationConfigChanged;
		TimeManager.PauseStateChanged += HandlePauseStateChanged;
		SaveManager.OnPostLoad += HandlePostLoad;

		primaryVelocity = Vector3Utility.zero;

		inputDevice = InControl.InputManager.ActiveDevice;

		InControl.InputManager.OnDeviceAttached += HandleDeviceAttached;
		InControl.InputManager.OnDeviceDetached += HandleDeviceDetached;

		BindingSourceType type = GetInitialInputType();
		KeyboardLayout = GetKeyboardLayout();
		gameAction = new InputAction(type);
		menuAction = new MenuAction(type);
		inputSet = InputSet.Game;
		UpdateInputSets();

		gameActionConfig = SaveManager.Configuration.GameActionSet;
		gameActionConfig.OnValueChanged += HandleGameActionConfigChange;

		touchControls = new Dictionary<TouchControlType, ITouchControlNonAlloc>();

		// The saved action set is applied immediately, either resetting to defaults or loading the
		// stored bindings.
		HandleGameActionConfigChange(gameActionConfig);

		currentDeviceOrientation = Input.deviceOrientation;

		Initialized = true;
	}

	/// <summary>
	/// After a save is loaded, any playing vibration is stopped and the touch controls are matched
	/// to the last binding type.
	/// </summary>
	private void HandlePostLoad()
	{
		ResetVibration();
		if (lastBindingSourceType == BindingSourceType.TouchBindingSource)
		{
			SetTouchActive(true);
		}
		else
		{
			SetTouchActive(false);
		}
	}

	private void HandleIngameOverlayStateChanged(bool isActive)
	{
		// The flag is set before MouseActive, so the setter sees the overlay and keeps the cursor
		// visible on desktop unless BrivonoNewsActive is set.
		IngameOverLayActive = isActive;
		MouseActive = true;
		ResetVibration();
	}

	private void HandleDeviceDetached(InputDevice device)
	{
		inputDeviceAttachmentStateChanged.Invoke(device, DeviceAttachmentState.Detached);
		DeviceAttachmentBindingSourceUpdate();
	}

	private void HandleDeviceAttached(InputDevice device)
	{
		inputDeviceAttachmentStateChanged.Invoke(device, DeviceAttachmentState.Attached);
		DeviceAttachmentBindingSourceUpdate();
	}

	/// <summary>
	/// Any non-touch device counts here, including unknown ones, unlike GetInitialInputType, which
	/// requires IsKnown.
	/// </summary>
	public static bool HasGamePad => Devices.Any(s => !(s is TouchInputDevice));
	public static bool HasTouch => Devices.OfType<TouchInputDevice>().Any();

	/// <summary>
	/// Chooses gamepad binding if any non-touch device is still attached, and the keyboard fallback
	/// otherwise. It runs on every attach and detach, so removing the last pad switches back to
	/// keyboard.
	/// </summary>
	private void DeviceAttachmentBindingSourceUpdate()
	{
		BindingSourceType type = FALLBACK_BINDINGSOURCETYPE;

		if (HasGamePad)
			type = BindingSourceType.DeviceBindingSource;

		lastBindingSourceType = type;

		// Sent after attach and after detach whenever at least one non-touch device is still
		// present.
		if (type == BindingSourceType.DeviceBindingSource)
			AnalyticsManager.SendEvent(Analytic.ControllerAttached, ("Scene", SceneManager.Scene));

		if (IngameUIManager.Exists)
		{
			// The type chosen above is never touch, so with the in-game UI present this branch
			// turns touch controls off.
			if (lastBindingSourceType == BindingSourceType.TouchBindingSource)
			{
				SetTouchActive(true);
			}
			else
			{
				SetTouchActive(false);
			}
		}

		ChangeBindingType(type);
	}

	/// <summary>
	/// Listeners are notified before touch controls change. The touch state is then set on for
	/// touch binding and off for anything else.
	/// </summary>
	private void ChangeBindingType(BindingSourceType type)
	{
		BedLog.Log(string.Format("Changed Binding Source to [{0}]", type));

		bindingSourceTypeChanged.Invoke(type);

		SetTouchActive(type == BindingSourceType.TouchBindingSource);
	}

	/// <summary>
	/// Before Initialize finishes, this does nothing. When touch is not allowed, only the flags
	/// change and touchObjects is left as it is. UpdateTouch shows the objects later once touch
	/// becomes allowed while enabled.
	/// </summary>
	public void SetTouchActive(bool active)
	{
		if (Initialized == false)
			return;

		if (active)
			touchManager.controlsEnabled = true;
		else
			touchManager.controlsEnabled = false;

		if (TouchAllowed)
			touchObjects.SetActive(active);

		touchEnabled = active;
	}

	/// <summary>
	/// For example, "defaults" matches DEFAULT_INPUTS and calls Reset, while any other text is
	/// passed to GameAction.Load.
	/// </summary>
	private void HandleGameActionConfigChange(string data)
	{
		if (string.Equals(data, DEFAULT_INPUTS, StringComparison.OrdinalIgnoreCase))
		{
			GameAction.Reset();
			return;
		}
		GameAction.Load(data);
	}

	private void HandleFullScreenConfigChange(bool value)
	{
		// Full screen confines the cursor to the window; windowed mode frees it.
		if (value)
			Cursor.lockState = CursorLockMode.Confined;
		else
			Cursor.lockState = CursorLockMode.None;
	}

	private void HandlePauseStateChanged(bool state)
	{
		ResetVibration();
	}

	/// <summary>
	/// Clears every timed vibration, then sends a silent value through Vibrate, which does nothing
	/// if there is no device or before Initialize assigns the vibration setting.
	/// </summary>
	public static void ResetVibration()
	{
		Instance.vibrations.Clear();

		Vibrate(Vibration.VibrationValue.CreateSilent());
	}

	/// <summary>
	/// Only a change to a level above zero plays a 0.3-second preview. Its low-frequency curve is
	/// flattened to zero at both ends.
	/// </summary>
	private void HandleVibrationConfigChanged(float level)
	{
		if (level > 0f)
		{
			Vibration vibration = Vibration.CreateVibration();
			vibration.amplitudeLow.KeyFrames = new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 0f) };
			Vibrate(vibration, 0.3f, PlayDirection.Forward);
		}
	}

	/// <summary>
	/// Both flags are read by the MouseActive setter to decide whether to force the cursor visible
	/// or hidden.
	/// </summary>
	public static bool IngameOverLayActive;
	public static bool BrivonoNewsActive;

	/// <summary>
	/// Returns gamepad binding at the first known device and skips unknown ones. A null or empty
	/// device list gives the keyboard fallback.
	/// </summary>
	private BindingSourceType GetInitialInputType()
	{
		ReadOnlyCollection<InputDevice> devices = InControl.InputManager.Devices;
		if (devices != null)
		{
			for (int i = 0; i < devices.Count; i++)
			{
				BedLog.Log(this, string.Format("Found input device: {0}", InputManager.Devices[i].DeviceStyle));
				InputDevice device = devices[i];
				if (device.IsKnown)
				{
					return BindingSourceType.DeviceBindingSource;
				}
			}
		}

		return InputManager.FALLBACK_BINDINGSOURCETYPE;
	}

	/// <summary>
	/// The first manager to start claims the instance and initializes. A later duplicate logs a
	/// warning and destroys its own GameObject. The instance that is already set is skipped.
	/// </summary>
	private void Start()
	{
		if (instance == null)
		{
			instance = this;
			Initialize();
		}
		else if (instance != this)
		{
			this.Warning("Multiple Input Managers in scene.");
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The binding type is updated before vibrations, so Vibrate checks this frame's binding source
	/// when deciding whether to silence the pad.
	/// </summary>
	private void Update()
	{
		UpdateMouseCursor();
		UpdateInputDevice();
		UpdatePrimaryVelocity();
		UpdateLastActiveBindingType();
		UpdateVibrations();
		UpdateTouch();
	}

	private void UpdateTouch()
	{
		// DeviceOrientationChanged is raised only when the orientation differs from the last one
		// recorded.
		if (currentDeviceOrientation != Input.deviceOrientation)
		{
			currentDeviceOrientation = Input.deviceOrientation;
			deviceOrientationChanged.Invoke(currentDeviceOrientation);
		}
		if (touchEnabled && touchObjects.activeSelf != TouchAllowed)
		{
			touchObjects.SetActive(TouchAllowed);
		}
	}

	/// <summary>
	/// Progress is the elapsed unscaled time divided by the duration, clamped to 0..1. For example,
	/// a 0.3-second vibration started 0.15 seconds ago gives 0.5, or 0.5 again when reversed. At 1
	/// the entry is removed, and i is decremented so the entry that moves into its slot is not
	/// skipped.
	/// </summary>
	private void UpdateVibrations()
	{
		float time = Time.unscaledTime;
		for (int i = 0; i < vibrations.Count; i++)
		{
			float durationPosition = Mathf.Clamp01((time - vibrations[i].startTime) / vibrations[i].duration);
			if (durationPosition == 1)
			{
				vibrations.RemoveAt(i);
				i--;
				// A silent value is sent when each entry finishes. Later entries in the list call
				// Vibrate after it in the same frame.
				Vibrate(Vibration.VibrationValue.CreateSilent());
			}
			else
			{
				if (vibrations[i].direction == PlayDirection.Reverse)
					durationPosition = 1f - durationPosition;

				Vibration vibration = vibrations[i].vibration;
				Vibrate(vibration.GetValue(durationPosition));
				onVibration.Invoke(vibration, durationPosition);
			}
		}
	}

	/// <summary>
	/// Keyboard or pad input hides the cursor, while mouse movement or clicks show it, with the
	/// mouse winning if both happen in one frame. Unpaused play with a player present hides it
	/// again unless the teleport cheat is on. The setter can still override the result.
	/// </summary>
	private void UpdateMouseCursor()
	{
		bool mouseActive = MouseActive;

		if ((AnyKeyIsPressed || AnyDeviceButtonWasPressed))
			mouseActive = false;

		if ((inputModule.MouseHasMoved || AnyMouseButtonWasPressed))
			mouseActive = true;

		if (PlayerManager.HasInstance && PlayerManager.PlayerExists && TimeManager.IsPaused == false && SaveManager.Configuration.CheatsTeleport == false)
			mouseActive = false;

		if (MouseActive != mouseActive)
			MouseActive = mouseActive;
	}

	/// <summary>
	/// Touch is checked first, so a touch in the same frame as a key or button press selects touch.
	/// In the touch state only keys and gamepad input leave it; mouse buttons are not checked
	/// there.
	/// </summary>
	private void UpdateLastActiveBindingType()
	{
		bool touch = Input.touchCount > 0;
		switch (lastBindingSourceType)
		{
			case BindingSourceType.DeviceBindingSource:
				if (touch)
				{
					lastBindingSourceType = BindingSourceType.TouchBindingSource;
					ChangeBindingType(lastBindingSourceType);
				}
				else if (AnyKeyIsPressed || AnyMouseButtonWasPressed)
				{
					lastBindingSourceType = FALLBACK_BINDINGSOURCETYPE;
					ChangeBindingType(lastBindingSourceType);
				}
				break;
			case BindingSourceType.KeyBindingSource:
				if (touch)
				{
					lastBindingSourceType = BindingSourceType.TouchBindingSource;
					ChangeBindingType(lastBindingSourceType);
				}
				else if (AnyDeviceButtonWasPressed)
				{
					lastBindingSourceType = BindingSourceType.DeviceBindingSource;
					ChangeBindingType(lastBindingSourceType);
				}
				break;
			case BindingSourceType.TouchBindingSource:
				if (AnyDeviceButtonWasPressed)
				{
					lastBindingSourceType = BindingSourceType.DeviceBindingSource;
					// Touch controls are switched off here before listeners are notified.
					// ChangeBindingType then switches them off again.
					SetTouchActive(false);
					ChangeBindingType(lastBindingSourceType);
				}
				else if (AnyKeyIsPressed)
				{
					lastBindingSourceType = FALLBACK_BINDINGSOURCETYPE;
					ChangeBindingType(lastBindingSourceType);
				}
				break;
		}
	}

	private void UpdateInputDevice()
	{
		InputDevice newDevice = InControl.InputManager.ActiveDevice;
		// A reference comparison with InControl's active device, so InputDeviceChanged fires only
		// when a different device object becomes active.
		if (inputDevice != newDevice)
		{
			inputDevice = newDevice;
			inputDeviceChanged.Invoke(inputDevice);
		}
	}

	/// <summary>
	/// Diagonal input is clamped to length 1. For example, Right 1 and Up 1 give (1,1), clamped to
	/// about (0.707,0.707), then stored as (0.707,0,0.707) on the ground plane with magnitude 1. A
	/// magnitude below 0.001 zeroes the vector and marks it inactive.
	/// </summary>
	private void UpdatePrimaryVelocity()
	{
		Vector2 primaryAxis = Vector2Utility.zero;
		primaryAxis += GetPrimaryVelocity();
		primaryAxis = Vector2.ClampMagnitude(primaryAxis, 1f);
		primaryVelocity = new Vector3(primaryAxis.x, 0, primaryAxis.y);
		primaryVelocityMagnitude = primaryAxis.magnitude;
		primaryVelocityActive = !IsInDeadZone(primaryVelocityMagnitude);
		if (primaryVelocityActive == false)
			primaryVelocity = Vector3Utility.zero;
	}

	/// <summary>
	/// Opposite directions cancel: holding Left and Right at full strength gives 0 on x.
	/// </summary>
	private Vector2 GetPrimaryVelocity()
	{
		return new Vector2(gameAction.Right.Value - gameAction.Left.Value,
						   GameAction.Up.Value - GameAction.Down.Value);
	}

	private void UpdateInputSets()
	{
		GameAction.Enabled = (inputSet & InputSet.Game) != 0;
		MenuAction.Enabled = (inputSet & InputSet.Menu) != 0;
	}

	/// <summary>
	/// Vibration is stopped both when the window gains focus and when it loses it.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		ResetVibration();
	}

	private static bool IsInDeadZone(float value)
	{
		return value < MINIMUM_AXIS_VALUE;
	}

	private static bool IsInSquaredDeadZone(float value)
	{
		return value < MINIMUM_SQUARE_AXIS_VALUE;
	}

	public static Vector3 PrimaryVelocity { get { return Instance.primaryVelocity; } }
	public static float PrimaryVelocityMagnitude { get { return Instance.primaryVelocityMagnitude; } }
	public static bool PrimaryVelocityActive { get { return Instance.primaryVelocityActive; } }
	public static InputSet InputSet { get { return Instance.inputSet; } }
	public static BindingSourceType LastBindingSourceType { get { return Instance.lastBindingSourceType; } }
	/// <summary>
	/// Returns true as soon as any binding of a is also bound on b. If a has no bindings, the
	/// result is false.
	/// </summary>
	public static bool ContainsOverlappingBindings(PlayerAction a, PlayerAction b)
	{
		foreach (var bindingSource in a.Bindings)
		{
			if (b.HasBinding(bindingSource))
				return true;
		}
		return false;
	}

	/// <summary>
	/// For example, with Game active, activating Menu gives Game|Menu and enables MenuAction as
	/// well.
	/// </summary>
	public static void ActivateInputSet(InputSet inputSet)
	{
		Instance.inputSet |= inputSet;
		Instance.UpdateInputSets();
	}

	public static void DeactivateInputSet(InputSet inputSet)
	{
		Instance.inputSet &= ~inputSet;
		Instance.UpdateInputSets();
	}

	/// <summary>
	/// A null vibration is ignored unless the request is a Stop, which silences the device at once.
	/// A Stop removes the first playing entry with the same vibration and duration and silences the
	/// device. Any other request is added, even a duplicate, and starts playing on the next
	/// UpdateVibrations.
	/// </summary>
	public static void Vibrate(Vibration vibration, float duration, PlayDirection direction = PlayDirection.Forward)
	{
		if (vibration == null)
		{
			if (direction == PlayDirection.Stop)
				Vibration.VibrationValue.VibrateSilent();
			else
				return;
		}

		VibrationWrapper wrapper = new VibrationWrapper(vibration, duration, direction);

		if (direction == PlayDirection.Stop)
		{
			Instance.vibrations.Remove(wrapper);
			Vibration.VibrationValue.VibrateSilent();
			return;
		}

		Instance.vibrations.Add(wrapper);
	}

	/// <summary>
	/// When the last input is not a gamepad, or the saved level is zero, a zeroed value is still
	/// sent, so a running pad motor stops. The level only matters here as zero versus nonzero.
	/// </summary>
	public static void Vibrate(Vibration.VibrationValue value)
	{
		if (InputDevice == null || Instance.vibrationConfig == null)
		{
			return;
		}

		if (LastBindingSourceType != BindingSourceType.DeviceBindingSource || (float)Instance.vibrationConfig == 0)
			value.Clear();

		InputDevice.Vibrate(value.AmplitudeLow, value.AmplitudeHigh);
	}

	public static BindingStyle BindingStyle { get { return CultureUtility.GetCulturalBindingStyle(); } }

	public static void SetControllerLight(Color color)
	{
	}

	/// <summary>
	/// The first control registered for a type is kept, and later ones of the same type are
	/// ignored. It reads the instance field directly, so Initialize must already have created the
	/// dictionary.
	/// </summary>
	public static void RegisterTouchControl(ITouchControlNonAlloc control)
	{
		if (instance.touchControls.ContainsKey(control.ControlType) == false)
		{
			instance.touchControls.Add(control.ControlType, control);
		}
	}

	/// <summary>
	/// Returns null when no control of that type has been registered.
	/// </summary>
	public static ITouchControlNonAlloc GetTouchControl(TouchControlType type)
	{
		instance.touchControls.TryGetValue(type, out ITouchControlNonAlloc control);
		return control;
	}

	private KeyboardLayout GetKeyboardLayout()
	{
		return KeyboardLayout.Qwerty;
	}

	public override string ToString()
	{
		return "InputManager";
	}
}
