/*
 * Describes one achievement as serializable data (ID, name, step count, local and cloud progress,
 * per-platform identifiers) and keeps a static cache of the achievements loaded from a JSON
 * resource. GetAllAchievements fills that cache on first use or on a forced reload, and Get looks
 * an achievement up by ID in it. New achievements draw an ID that differs from every cached one.
 * Callers that track progress work on the results of Copy, so the cached prototypes stay
 * unchanged. AchivementCollection is the root object the resource is read into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public sealed class Achievement
{
    public const string  RESOURCE_PATH = "Achievements/Achievements";
    /// <summary>
    /// Keyed by achievement ID. An empty dictionary is also the sign that nothing has been loaded
    /// yet, so GetAllAchievements retries the load while it stays empty.
    /// </summary>
    static readonly Dictionary<int, Achievement> cachedAchievements = new Dictionary<int, Achievement>();

    public int ID;
    public string name;
    public int progressSteps = 1;
    public int cloudProgress;
    public int progress;
    public bool hidden;
    public string notes;
    /// <summary>
    /// Indexed by the integer value of AchievementPlatform. ToIdentifier falls back to name when
    /// the array is too short or the entry is null or empty.
    /// </summary>
    public string[] platformIdentifier = new string[0];
    /// <summary>
    /// With the default progressSteps of 1, a single unit of progress completes the achievement.
    /// Progress above the step count also counts as achieved.
    /// </summary>
    public bool IsAchieved => Progress >= progressSteps;

    public enum AchievementPlatform
    {
        None,
        Logger,
        Steamworks,
        Origin,
        PS4,
        IOS,
        Android,
        Stadia,
        XboxLive
    }

    /// <summary>
    /// Starts from the object's hash code and keeps scanning all cached achievements until a full
    /// pass finds no equal ID. A clash, or a candidate of zero, shifts the candidate by a random
    /// offset and forces another pass. Calling this may trigger the resource load in
    /// GetAllAchievements.
    /// </summary>
    int CreateID()
    {
        int candidate = GetHashCode();
        bool valid = false;

        while(!valid)
        {
            // Sanity check in case there are no collisions
            valid = true;
            foreach(Achievement achievement in GetAllAchievements().Values)
            {
                if (achievement.ID == candidate || candidate == 0)
                {
                    valid = false;
                    // The integer overload of Random.Range excludes its upper bound, so the shift
                    // lies in -1000..999.
                    candidate += UnityEngine.Random.Range(-1000, 1000);
                    continue;
                }
            }
        }

        return candidate;
    }

    /// <summary>
    /// platformIdentifier is copied with ToArray, so editing a copy's identifiers leaves the cached
    /// prototype's array alone.
    /// </summary>
    public Achievement Copy()
    {
        return new Achievement
        {
            ID = ID,
            name = name,
            Progress = Progress,
            CloudProgress = CloudProgress,
            progressSteps = progressSteps,
            hidden = hidden,
            notes = notes,
            platformIdentifier = platformIdentifier.ToArray()
        };
    }

    public Achievement() { }

    public Achievement(string name)
    {
        this.name = name;
        ID = CreateID();
    }

    /// <summary>
    /// Two achievements match when their IDs are equal, even if their progress or names differ.
    /// </summary>
    public bool Compare(Achievement achievement)
    {
        return achievement.ID == ID;
    }

    /// <summary>
    /// CurrentPlatform is None (index 0). With an empty platformIdentifier array, 0 &gt; -1 holds,
    /// so the name is returned. The short-circuit also keeps the array index from running out of
    /// range.
    /// </summary>
    public string ToIdentifier(AchievementPlatform platform)
    {
        if((int)platform > platformIdentifier.Length - 1 || string.IsNullOrEmpty(platformIdentifier[(int)platform]))
        {
            return name;
        }
        return platformIdentifier[(int)platform];
    }

    public string ToIdentifier()
    {
        return ToIdentifier(CurrentPlatform);
    }

    public static AchievementPlatform CurrentPlatform => AchievementPlatform.None;

    public int Progress
    {
        get => progress;
        set => progress = value;
    }

    public int CloudProgress
    {
        get => cloudProgress;
        set => cloudProgress = value;
    }

    public static Achievement Get(int ID, bool forceReload = false)
    {
        Achievement achievement;
        GetAllAchievements(forceReload).TryGetValue(ID, out achievement);
        return achievement;
    }

    public static Dictionary<int, Achievement> GetAllAchievements(bool forceReload = false)
    {
        // If the resource fails to load, the cache is left as it was. An empty cache means the
        // next call tries again.
        if (cachedAchievements.Count == 0 || forceReload)
        {
            AchivementCollection collection = JSONResource.LoadAsResource<AchivementCollection>(RESOURCE_PATH);
            if (collection != null)
            {
                List<Achievement> achievements = collection.allAchievements;
                cachedAchievements.Clear();
                foreach (Achievement achievement in achievements)
                {
                    // When two entries share an ID, the later one in the list replaces the earlier
                    // one.
                    cachedAchievements[achievement.ID] = achievement;
                }
            }
        }
        return cachedAchievements;
    }

    public override string ToString()
    {
        return $"{name} [{progress}/{progressSteps}]";
    }
}

[Serializable]
public class AchivementCollection : JSONResource
{
    /// <summary>
    /// Field name the JSON resource is deserialized into.
    /// </summary>
    public List<Achievement> allAchievements = new List<Achievement>();

    public AchivementCollection() { }

    public AchivementCollection(List<Achievement> achivements)
    {
        allAchievements = achivements;
    }
}
