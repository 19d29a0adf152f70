/*
 * Declares the platform calls for achievements: setup, connecting a user whose achievement list
 * arrives through a callback, and granting or updating progress.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The platform service that AchievementManager mirrors achievement progress to.
/// </summary>
public interface IAchievementPlatform
{
    void Initialize();

    void ConnectUser(Action<List<Achievement>> platformData);

    bool IsAchieved(Achievement achievement);

    /// <summary>
    /// The callback defaults to null, so callers may leave it out.
    /// </summary>
    void GrantAchievement(Achievement achievement, Action<bool> callback = null);

    void IncrementAchievementProgress(Achievement achievement, int amount);

    void SetAchievementProgress(Achievement achievement, int progress, Action<bool> callback = null);

    bool IsConnected();
}
