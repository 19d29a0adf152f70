// Stand-in for UnityEngine.Analytics.AnalyticsEvent (Unity Analytics): events go nowhere; each send answers that analytics is disabled.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static partial class AnalyticsEvent
	{
		public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
		public static AnalyticsResult AchievementUnlocked(string achievementId, IDictionary<string, object> eventData = null) => AnalyticsResult.AnalyticsDisabled;
	}
}
