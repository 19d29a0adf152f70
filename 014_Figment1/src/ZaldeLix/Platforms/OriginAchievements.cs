/*
 * Matches the game's achievements against Origin through the static OriginManager SDK handle.
 * ConnectUser stores a callback and queries every achievement. The response is dropped once the
 * SDK is no longer initialized. Otherwise, if there is no error, it is flattened across sets,
 * merged into copies of the game's achievements, cached for IsAchieved and handed once to the
 * stored callback. Every progress write goes through SetAchievementInternal, which sends an
 * increment rather than a total, and Origin errors are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.Assets;
using UnityEngine;

namespace ZaldeLix.Platforms
{
    class OriginAchievements : IAchievementPlatform
    {
        /// <summary>
        /// Timeout passed to every Origin query and grant request made here.
        /// </summary>
        const int TIMEOUT = 3000;

        /// <summary>
        /// Held only until the first successful query response, then cleared so the caller is
        /// notified once.
        /// </summary>
        Action<List<Achievement>> receivePlatformDataCallback;
        bool connected;
        List<Achievement> cachedAchievements;

        public void ConnectUser(Action<List<Achievement>> platformData)
        {
            receivePlatformDataCallback = platformData;
           OriginManager.OriginSDK.QueryAchievements(OriginManager.UserId, OriginManager.PersonaId, All: true, GameId: null, Timeout: TIMEOUT, Callback: OnAchievementDataReceived);
        }
    
        void OnAchievementDataReceived(AchievementSetsT response, OriginErrorT err)
        {
            // A response that arrives after the SDK was shut down or disconnected is ignored,
            // which leaves connected and the cache unchanged.
            if(OriginManager.Initialized == false)
                return;
            
            if (err == OriginErrorT.CORE_NO_ERROR)
            {
                // Origin groups achievements into sets, and SelectMany joins every set's entries
                // into one list for matching.
                var achievements = response.AchievementSet.SelectMany(s => s.Achievement).ToList();
                Debug.Log("Received stats and achievements");
                connected = true;
                cachedAchievements = BuildPlatformData(achievements);
                if(receivePlatformDataCallback != null)
                {
                    receivePlatformDataCallback(cachedAchievements);
                    receivePlatformDataCallback = null;
                }
            }
            else
            {
                Debug.Log($"Failed requesting stats, {err}");
            }
        }
        
        /// <summary>
        /// Keeps only the game achievements that have a matching Origin Id. Each one is stored as a
        /// copy whose progress is the larger of the local and Origin values, so local 6 and Origin
        /// 4 give 6.
        /// </summary>
        List<Achievement> BuildPlatformData(List<AchievementT> originData)
        {
            var data = new List<Achievement>();
            foreach (var achievement in Achievement.GetAllAchievements().Values)
            {
                var originAchievementId = achievement.ToIdentifier();
#pragma warning disable CS0618 // Type or member is obsolete
                var originAchievement = originData.Where(o => o.Id == originAchievementId).FirstOrDefault();
#pragma warning restore CS0618
                if(originAchievement == null)
                    continue;
                
                var a = achievement.Copy();
                var progress = originAchievement.Progress;
                a.progress = Mathf.Max(progress, a.progress); 
                data.Add(a);
            }
            return data;
        }
        
        public void GrantAchievement(Achievement achievement, Action<bool> callback = null)
        {
            // Granting is expressed as setting progress to the full step count, so it also becomes
            // an increment.
            SetAchievementProgress(achievement, achievement.progressSteps);
        }

        public void IncrementAchievementProgress(Achievement achievement, int amount)
        {
            // The amount is passed through as the increment unchanged, with no clamping against
            // progressSteps.
            SetAchievementInternal(achievement.ToIdentifier(), amount);
        }
        
        public void SetAchievementProgress(Achievement achievement, int progress, Action<bool> callback = null)
        {
            Debug.Log($"Setting achievement \"{achievement.name}\" to {progress}/{achievement.progressSteps}");
            
            
            //Origin seems to swap How to get Progress.
            //Guess we'll have to increment

            int increment = progress- achievement.progress;
            // Example: a target of 5 with local progress 3 sends an increment of 2, and a target
            // below local progress sends a negative increment.
            SetAchievementInternal(achievement.ToIdentifier(), increment);
        }

        public void Initialize()
        {
        }
        
        void SetAchievementInternal(string achievementID, int increment)
        {
            Debug.Log($"Incrementing Origin achievement [{achievementID}] with {increment}");
            OriginManager.OriginSDK.GrantAchievement(OriginManager.UserId, OriginManager.PersonaId, AchievementId: achievementID, AchievementCode: OriginManager.AchievementCode, Progress: increment, Timeout: TIMEOUT, Callback: AchievementResponse);
        }

        void AchievementResponse(AchievementT resp ,OriginErrorT err )
        {
            if(err != OriginErrorT.CORE_NO_ERROR)
                Debug.Log(err);
        }

        public bool IsAchieved(Achievement achievement)
        {
            // Scans the cached copies in order by ID; an achievement absent from the cache reports
            // false.
            for (int i = 0; i < cachedAchievements.Count; i++)
            {
                var oa = cachedAchievements[i];
                if (oa.ID == achievement.ID)
                    return oa.IsAchieved;
            }
            return false;
        }

        public bool IsConnected ()
        {
            return connected;
        }
        
        public void ShowAchievementsUI()
        {
            
        }
    }
}
