using ZaldeLix.Utility;

public static class CoreMigrationUtility
{
	/// <summary>
	/// Any mode not listed maps to Clock.Update.
	/// </summary>
	public static Clock UpdateModeToClock(UpdateMode mode)
	{
		switch (mode)
		{
			case UpdateMode.Physics:
				return Clock.Physics;
			case UpdateMode.SmoothTime:
				return Clock.SmoothTime;
			case UpdateMode.UnscaledTime:
				return Clock.UnscaledTime;
			default:
				return Clock.Update;
		}
	}
}
