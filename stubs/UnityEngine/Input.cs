// Stand-in for UnityEngine.Input and Cursor (Unity engine: keys, mouse, touches, device orientation, cursor): no input device is attached, so everything reads idle.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Space = 32,
		A = 97, E = 101, I = 105, L = 108, Q = 113,
		Keypad0 = 256, Keypad1 = 257, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad8 = 264,
		KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287,
		LeftShift = 304, LeftControl = 306
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public partial struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static partial class Input
	{
		/// <summary>
		/// Every key and button reads false here, and GetAxis gives 0 for any name, while Unity
		/// reports live input and throws on an undefined axis name.
		/// </summary>
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static bool GetMouseButton(int button) => false;
		public static bool GetMouseButtonDown(int button) => false;
		public static float GetAxis(string axisName) => 0f;
		public static bool anyKeyDown => false;
		public static Vector3 mousePosition => Vector3.zero;
		public static int touchCount => 0;
		public static Touch[] touches => new Touch[0];
		public static Touch GetTouch(int index) => throw new System.ArgumentOutOfRangeException(nameof(index), "No touch is down.");
		public static string[] GetJoystickNames() => new string[0];
		public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;
	}

	public enum CursorLockMode { None, Locked, Confined }
	public enum CursorMode { Auto, ForceSoftware }

	public static partial class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
