using System;
using System.Collections.Generic;
using ZaldeLix;
using UnityEngine;

#nullable enable

/// <summary>
/// Achievement platform that does nothing: every call returns without effect, callbacks are never
/// invoked, and IsConnected and IsAchieved always report false.
/// </summary>
public class StadiaAchievements : IAchievementPlatform
{
	public void ConnectUser(Action<List<Achievement>> platformData)
	{
	}

	public void GrantAchievement(Achievement achievement, Action<bool>? callback = null)
	{
	}

	public void IncrementAchievementProgress(Achievement achievement, int amount)
	{
	}

	public void Initialize()
	{
	}

	public bool IsAchieved(Achievement achievement)
	{
		return false;
	}

	public bool IsConnected()
	{
		return false;
	}

	public void SetAchievementProgress(Achievement achievement, int progress, Action<bool>? callback = null)
	{
	}
}
