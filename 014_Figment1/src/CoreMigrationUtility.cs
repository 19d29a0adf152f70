using ZaldeLix.Utility;

public static class CoreMigrationUtility
{
	/// <summary>
	/// Any mode not listed maps to Clock.Normal.
	/// </summary>
	public static Clock UpdateModeToClock(UpdateMode mode)
	{
		switch (mode)
		{
			case UpdateMode.Physics:
				return Clock.FixedTime;
			case UpdateMode.SmoothTime:
				return Clock.Normal;
			case UpdateMode.UnscaledTime:
				return Clock.UnscaledTime;
			default:
				return Clock.Normal;
		}
	}
}
