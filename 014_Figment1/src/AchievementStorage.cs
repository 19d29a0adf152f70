/*
 * Holds the per-run copies of achievements, keyed by ID, that AchievementManager mutates, leaving
 * the static prototypes in Achievement untouched. It merges cloud values in, zeroes local progress
 * on Clear, and saves or restores progress as a count followed by ID, progress and step triples.
 * Achievements missing from the dictionary are copied from the global cache on demand.
 */
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.State;
using UnityEngine;

public class AchievementStorage
{
	private readonly Dictionary<int, Achievement> currentAchievements = new Dictionary<int, Achievement>();

	public AchievementStorage()
	{
		Dictionary<int, Achievement> achievements = Achievement.GetAllAchievements();
		foreach(int id in achievements.Keys)
		{
			currentAchievements[id] = achievements[id].Copy();
		}
	}

	public void Clear()
	{
		foreach (int id in currentAchievements.Keys)
		{
			currentAchievements[id].Progress = 0;
		}
	}

	public Dictionary<int, Achievement> CurrentAchievements => currentAchievements;

	/// <summary>
	/// For each known ID, cloud progress becomes the larger of the remote entry's cloud and local
	/// values; for example, remote 2 and 4 give 4. Unknown IDs are skipped. Returns true if any ID
	/// matched, even when no value changed.
	/// </summary>
	public bool CloudUpdate(List<Achievement> cloudAchievements)
	{
		bool updated = false;
		foreach (Achievement achievement in cloudAchievements)
		{
			Achievement instance = GetAchievementInstance(achievement.ID);
			if (instance != null)
			{
				instance.CloudProgress = Mathf.Max(achievement.CloudProgress, achievement.progress);
				updated = true;
			}
		}
		return updated;
	}

	public void GetState(IWriter writer)
	{
		writer.Write(currentAchievements.Count);
		Achievement[] achievements = currentAchievements.Values.ToArray();
		for(int i = 0; i < achievements.Length; i++)
		{
			writer.Write(achievements[i].ID);
			writer.Write(achievements[i].progress);
			writer.Write(achievements[i].progressSteps);
		}
	}

	public void SetState(IReader reader)
	{
		// All three integers are read for every entry, even when the ID is unknown, so the reader
		// stays aligned with the layout GetState writes. progressSteps is overwritten from the
		// save as well as progress.
		int count = reader.ReadInt32();
		for(int i = 0; i < count; i++)
		{
			int id = reader.ReadInt32();
			Achievement instance = GetAchievementInstance(id);
			int progress = reader.ReadInt32();
			int progressSteps = reader.ReadInt32();
			if (instance != null)
			{
				instance.progress = progress;
				instance.progressSteps = progressSteps;
			}
		}
	}

	public Achievement GetAchievementInstance(Achievement achievement)
	{
		return GetAchievementInstance(achievement.ID);
	}

	/// <summary>
	/// Returns the stored copy, or else copies the prototype from the global cache and keeps it.
	/// Returns null when the ID exists in neither place.
	/// </summary>
	public Achievement GetAchievementInstance(int id)
	{
		if(currentAchievements.TryGetValue(id, out Achievement instance))
		{
			return instance;
		}

		Achievement prototype = Achievement.Get(id);
		if (prototype != null)
		{
			instance = prototype.Copy();
			currentAchievements[instance.ID] = instance;
		}
		return instance;
	}
}
