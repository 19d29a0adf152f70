// Stand-in for InControl's enums (InControl input library): Key, Mouse, InputControlType, BindingSourceType, device styles/classes, touch units/targets.
namespace InControl
{
	public enum Key
	{
		None,
		Shift, Alt, Command, Control,
		LeftShift, LeftAlt, LeftCommand, LeftControl,
		RightShift, RightAlt, RightCommand, RightControl,
		Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Backquote, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash,
		Semicolon, Quote, Return, Comma, Period, Slash, Space,
		Insert, Delete, Home, End, PageUp, PageDown,
		LeftArrow, RightArrow, UpArrow, DownArrow,
		Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
		Numlock, PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod
	}

	public enum Mouse
	{
		None,
		LeftButton, RightButton, MiddleButton,
		NegativeX, PositiveX, NegativeY, PositiveY,
		PositiveScrollWheel, NegativeScrollWheel,
		Button4, Button5, Button6, Button7, Button8, Button9
	}

	/// <summary>
	/// Like the other enums here, this holds only some of InControl's members, numbered from zero
	/// by position, so the numbers need not match the library's. Save and Load write and read them
	/// by name.
	/// </summary>
	public enum InputControlType
	{
		None = 0,
		LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
		RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		Action1, Action2, Action3, Action4,
		Back, Start, Select, System, Options, Pause, Menu, Share, Home, View, Power, Capture, Plus, Minus,
		TouchPadButton, TouchPadXAxis, TouchPadYAxis,
		LeftStickX, LeftStickY, RightStickX, RightStickY, DPadX, DPadY,
		Button10, Button11
	}

	public enum BindingSourceType
	{
		None,
		DeviceBindingSource,
		KeyBindingSource,
		MouseBindingSource,
		UnknownDeviceBindingSource,
		TouchBindingSource
	}

	public enum BindingSourceRejectionType
	{
		None,
		DuplicateBindingOnAction,
		DuplicateBindingOnActionSet
	}

	public enum InputDeviceClass
	{
		Unknown,
		Controller,
		Keyboard,
		Mouse
	}

	public enum InputDeviceStyle
	{
		Unknown,
		Keyboard,
		Xbox360,
		XboxOne,
		PlayStation2,
		PlayStation3,
		PlayStation4,
		PlayStationMove,
		AppleMFiXboxOne
	}

	public enum TouchUnitType
	{
		Pixels,
		Percent
	}

	public enum TouchControlAnchor
	{
		TopLeft, CenterLeft, BottomLeft,
		TopCenter, Center, BottomCenter,
		TopRight, CenterRight, BottomRight
	}

	public enum ButtonTarget
	{
		None,
		Action1, Action2, Action3, Action4,
		LeftTrigger, RightTrigger, LeftBumper, RightBumper,
		DPadUp, DPadDown, DPadLeft, DPadRight,
		Menu
	}
}

// Namespaces of the library that 014 imports without using a type from them.
// Empty namespaces are not seen from another assembly, so each holds one internal marker type.
namespace InControl.UnityDeviceProfiles { internal static class NamespaceMarker { } }
namespace InControl.ControlsUtility { internal static class NamespaceMarker { } }
