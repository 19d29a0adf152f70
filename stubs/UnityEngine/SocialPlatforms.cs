// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (Unity engine: game-service sign-in and achievements): no social platform here, so sign-in fails and nothing is reported.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
		void ReportProgress(Action<bool> callback);
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class Achievement : IAchievement
	{
		public Achievement(string id, double percentCompleted)
		{
			this.id = id;
			this.percentCompleted = percentCompleted;
		}

		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed => percentCompleted >= 100d;

		/// <summary>No platform to report to: the callback hears it failed.</summary>
		public void ReportProgress(Action<bool> callback) => callback?.Invoke(false);
	}

	public class LocalUser : ILocalUser
	{
		public bool authenticated => false;
		public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
	}
}

namespace UnityEngine
{
	public static partial class Social
	{
		public static ILocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();
		public static void LoadAchievements(Action<IAchievement[]> callback) => callback?.Invoke(new IAchievement[0]);
		public static void ShowAchievementsUI() { }
	}
}
