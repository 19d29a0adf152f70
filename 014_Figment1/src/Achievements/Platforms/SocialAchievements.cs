using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Achievements.Platforms
{
    /// <summary>
    /// Base class for SocialAchievements
    /// </summary>
    public abstract class SocialAchievements : IAchievementPlatform
    {
        private enum AuthState
        {
            None,
            Connecting,
            Connected
        }

        private AuthState state = AuthState.None;
        /// <summary>
        /// Maps an Achievement ID to its platform achievement; empty until ConnectUser loads data,
        /// so IsAchieved returns false and grants are ignored until then.
        /// </summary>
        private readonly Dictionary<int, IAchievement> unityAchievementLookup = new Dictionary<int, IAchievement>();

        /// <summary>
        /// Initialize the platform
        /// </summary>
        public void Initialize()
        {
            // Does nothing for now
        }

        /// <summary>
        /// Connect the user
        /// </summary>
        public virtual void ConnectUser(Action<List<Achievement>> platformData)
        {
            // Only a call from None starts sign-in, so repeat calls while connecting or after
            // connecting do nothing.
            if (state != AuthState.None) return;
            state = AuthState.Connecting;
            Social.localUser.Authenticate(success =>
            {
                // A failed sign-in returns to None so a later call can retry; a successful one
                // stays Connecting until achievements have loaded.
                state = success ? state : AuthState.None;
                if (success)
                    Social.LoadAchievements(unityAchievements =>
                    {
                        var achievements = new List<Achievement>();
                        foreach (var achievement in Achievement.GetAllAchievements(false).Values)
                        {
                            var id = achievement.ToIdentifier();
                            // An achievement the platform did not return gets a zero-percent
                            // entry, so every local achievement has a lookup entry and can still
                            // be reported.
                            var unityAchievement = unityAchievements.FirstOrDefault(o => o.id == id) ??
                                                   new UnityEngine.SocialPlatforms.Impl.Achievement(id, 0d);
                            var progress = unityAchievement.percentCompleted;
                            var newAchievement = achievement.Copy();
                            // Platform progress is a 0 to 100 percentage turned into steps, e.g.
                            // 50% of 10 steps gives 5, and 33.3% of 3 steps gives 1.
                            newAchievement.Progress =
                                Mathf.RoundToInt((float) (progress * newAchievement.progressSteps) / 100f);
                            unityAchievementLookup[newAchievement.ID] = unityAchievement;
                            achievements.Add(newAchievement);
                        }

                        // Connected is set only after the lookup is filled.
                        state = AuthState.Connected;
                        platformData?.Invoke(achievements);
                    });
            });
        }

        /// <summary>
        /// Check if an achievement is earned
        /// </summary>
        /// <param name="achievement">Achievement to check</param>
        /// <returns>True if achievement achieved</returns>
        public bool IsAchieved(Achievement achievement)
        {
            return unityAchievementLookup.TryGetValue(achievement.ID, out var unityAchievement) &&
                   unityAchievement.completed;
        }

        /// <summary>
        /// Grant an achievement bypassing steps. If it's a progress achievement, it will grant it to 100%.
        /// </summary>
        /// <param name="achievement">Achievement to grant</param>
        /// <param name="callback">Callback</param>
        public void GrantAchievement(Achievement achievement, Action<bool> callback = null)
        {
            if (!unityAchievementLookup.TryGetValue(achievement.ID, out var unityAchievement)) return;
            SetAchievementInternal(unityAchievement, 100);
        }

        /// <summary>
        /// Increase the progress of an achievement. Will grant an achievement if progress steps is met.
        /// </summary>
        /// <param name="achievement">Achievement to target</param>
        /// <param name="amount">Amount to increment by</param>
        public void IncrementAchievementProgress(Achievement achievement, int amount)
        {
            BedLog.Log($"Incrementing progress for {achievement.name} with {amount}");
            // Progress below the target is never reported; only reaching the target is.
            if (achievement.progress + amount < achievement.progressSteps) return; // Only grant when target is met
            // A missing entry leaves null, which SetAchievementInternal ignores.
            unityAchievementLookup.TryGetValue(achievement.ID, out var unityAchievement);
            // The value is not clamped, e.g. 12 of 10 steps reports 120.
            SetAchievementInternal(unityAchievement, ((100 * (achievement.progress + amount)) /
                                                       (float) achievement.progressSteps));
        }

        /// <summary>
        /// Set an exact progress of an achievement. Will grant an achievement if progress steps is met.
        /// </summary>
        /// <param name="achievement">Achievement to target</param>
        /// <param name="progress">Progress amount</param>
        /// <param name="callback">Callback for when it's done</param>
        public void SetAchievementProgress(Achievement achievement, int progress, Action<bool> callback = null)
        {
            BedLog.Log($"Setting progress for {achievement.name} to {progress}");
            if (progress < achievement.progressSteps) return; // Only grant when target is met
            unityAchievementLookup.TryGetValue(achievement.ID, out var unityAchievement);
            SetAchievementInternal(unityAchievement, ((100 * progress) / (float) achievement.progressSteps));
        }

        /// <summary>
        /// Show the achievements UI
        /// </summary>
        public void ShowAchievementsUI()
        {
            if (!Social.localUser.authenticated) return;
            Social.ShowAchievementsUI();
        }

        /// <summary>
        /// Checks to see if user is connected
        /// </summary>
        /// <returns>Connected</returns>
        public bool IsConnected()
        {
            // This checks platform sign-in, which can be true before achievements have loaded.
            return Social.localUser.authenticated;
        }

        /// <summary>
        ///  Sets the achievement value
        /// </summary>
        /// <param name="unityAchievement">Unity achievement target</param>
        /// <param name="value">Achievement progress</param>
        protected virtual void SetAchievementInternal(IAchievement unityAchievement, float value)
        {
            // Null means the achievement was not loaded from the platform.
            if (unityAchievement == null) return;
            // The local percentage is updated even when signed out, but progress is only reported
            // while authenticated.
            unityAchievement.percentCompleted = value;
            if (!Social.localUser.authenticated) return;
            unityAchievement.ReportProgress(success =>
            {
                BedLog.Log(unityAchievement.id + " update " + (success ? "succeeded" : "failed"));
            });
        }
    }
}
