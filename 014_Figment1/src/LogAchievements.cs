/*
 * Implements IAchievementPlatform by writing each request to the debug log instead of calling an
 * external service. ConnectUser never invokes its callback, so no cloud data arrives. IsAchieved
 * reflects local progress, and IsConnected always reports true.
 */
using System.Collections.Generic;

public sealed class LogAchievements : IAchievementPlatform
{
	private const string NO_IDENTIFIER = "NO IDENTIFIER";

	public void Initialize()
	{
	}

	public void ConnectUser(System.Action<List<Achievement>> platformData)
	{
	}

	public bool IsAchieved(Achievement achievement)
	{
		return achievement.IsAchieved;
	}

	public void GrantAchievement(Achievement achievement, System.Action<bool> callback = null)
	{
		// ToIdentifier returns the name unless a platform ID is set; the fallback text covers a
		// null name.
		string identifier = achievement.ToIdentifier() ?? NO_IDENTIFIER;
		// Callbacks report success immediately, before the message is logged.
		callback?.Invoke(true);
		LogMessage("Grant achievement: {0} ({1})", achievement.name, identifier);
	}

	public void IncrementAchievementProgress(Achievement achievement, int amount)
	{
		string identifier = achievement.ToIdentifier() ?? NO_IDENTIFIER;
		LogMessage("Increase Achievement Progress for {0} ({1}) by {2}", achievement.name, identifier, amount);
	}

	public void SetAchievementProgress(Achievement achievement, int progress, System.Action<bool> callback = null)
	{
		string identifier = achievement.ToIdentifier() ?? NO_IDENTIFIER;
        callback?.Invoke(true);
		LogMessage("Set Achievement Progress for {0} ({1}) by {2}", achievement.name, identifier, progress);
	}

	public void ShowAchievementsUI()
	{
		LogMessage("Show Achievements UI");
	}

	public bool IsConnected()
	{
		LogMessage("Check Achievements Connection");
		return true;
	}

	private static void LogMessage(string format, params object[] args)
	{
		Log.DebugNoContext("[Log Achievements] " + string.Format(format, args));
	}
}
