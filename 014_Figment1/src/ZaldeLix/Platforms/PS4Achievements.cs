/*
 * Keeps no trophy state of its own: achievement status is read from the Achievement object.
 * Progress calls only log, and once the requested value reaches progressSteps they call
 * GrantAchievement, which itself only logs. Connection is always reported as available.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace ZaldeLix.Platforms
{
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    public sealed class PS4Achievements : IAchievementPlatform
    {
        public void Initialize()
        {

        }

        public void ConnectUser(Action<List<Achievement>> platformData)
        {

        }
        
        public bool IsAchieved(Achievement achievement)
        {
            return achievement.IsAchieved;
        }

        public void GrantAchievement (Achievement achievement, Action<bool> callback = null)
        {

            BedLog.Log(this,  "Achieved " + achievement.name);
        }

        public void IncrementAchievementProgress (Achievement achievement, int amount)
        {

            BedLog.Log(this, $"Incrementind progress for {achievement.name} with {amount}");
            // Example: progress 3 plus amount 2 against 5 steps reaches the threshold and grants;
            // the achievement's progress field is not updated here.
            if ((achievement.progress + amount) >= achievement.progressSteps)
            {
                GrantAchievement(achievement);
            }
        }

        public void SetAchievementProgress(Achievement achievement, int progress, Action<bool> callback = null)
        {
            BedLog.Log(this, $"Setting progress for {achievement.name} to {progress}");
            if (progress >= achievement.progressSteps)
            {
                GrantAchievement(achievement);
            }
        }


        public void ShowAchievementsUI()
        {
        }



        public bool IsConnected()
        {
            BedLog.Log(this, "NP Trophy connect");
            // Reports connected unconditionally, after a log line on each call.
            return true;
        }
    }
}
