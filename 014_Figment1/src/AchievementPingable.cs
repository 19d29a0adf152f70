/*
 * Lets a pingable scene object advance an achievement when it is pinged with no parameter. Each
 * ping confirms the ID exists in the loaded achievement data, then asks the AchievementManager to
 * either set a fixed progress value or add to the current progress.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Identifiable;

public sealed class AchievementPingable : PingableStateBehaviour
{
	public int achievementID;
	public string lastAchievementName;
	/// <summary>
	/// When set, specificProgress is sent as an absolute value through SetProgress; otherwise
	/// AddProgress adds the given amount.
	/// </summary>
	[Tooltip("If true, the value is sat to exact amount progress.")]
	public bool forceProgress;
	public int specificProgress = 1;

	public override IIdentifiableStateType StateBehaviourType => IndirectPipeTypes.Achievement;

	/// <summary>
	/// Only parameterless pings are accepted; any other parameter type is logged as an error and
	/// ignored.
	/// </summary>
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		if(parameter.parameterType == PingParameterType.None)
		{
			base.Ping(sender, parameter, animationDelay, index);
		}
		else
		{
			LogWrongTypeError(parameter);
		}
	}

	/// <summary>
	/// Appearance pings add the default single step, or set specificProgress when forceProgress is
	/// on.
	/// </summary>
	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if(parameter.parameterType == PingParameterType.None)
		{
			SetProgress();
		}
		else
		{
			LogWrongTypeError(parameter);
		}
	}

	public void SetProgress(int amount = 1)
	{
		// Looks the ID up in the global cache, so an ID missing from the resource is reported with
		// the last known name and never reaches the manager.
		if(Achievement.Get(achievementID) == null)
		{
			Debug.LogErrorFormat("Achievement with name \"{0}\" and ID [{1}] is missing and cannot be pinged!", lastAchievementName, achievementID);
			return;
		}

		if (forceProgress)
		{
			AchievementManager.Instance.SetProgress(achievementID, specificProgress);
		}
		else
		{
			AchievementManager.Instance.AddProgress(achievementID, amount);
		}
	}

	/// <summary>
	/// Reads and writes nothing, so this behaviour stores no per-object save data. Progress is
	/// saved by AchievementManager's storage instead.
	/// </summary>
	public override void SetState(IReader reader)
	{
	}

	public override void GetState(IWriter writer)
	{
	}
}
