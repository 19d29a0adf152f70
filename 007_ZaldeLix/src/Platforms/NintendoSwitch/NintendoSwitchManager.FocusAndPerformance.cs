namespace ZaldeLix.Platforms.NintendoSwitch
{
	public sealed partial class NintendoSwitchManager
	{
		public partial class Notification
		{
			/// <summary>
			/// Whether the game has the system's focus.
			/// </summary>
			public enum FocusState
			{
				InFocus,
				OutOfFocus,
				Background,
			}

			private static FocusState focusState = FocusState.InFocus;

			/// <summary>
			/// True while the system must wait for the game before closing it.
			/// </summary>
			public static bool IsInExitRequestHandlingSection { get; private set; }

			public static FocusState GetCurrentFocusState() => focusState;

			public static void EnterExitRequestHandlingSection() => IsInExitRequestHandlingSection = true;

			public static void LeaveExitRequestHandlingSection() => IsInExitRequestHandlingSection = false;
		}

		public partial class Performance
		{
			public enum PerformanceMode
			{
				Normal,
				Boost,
			}
		}
	}
}
