/*
 * Checks whether a PlayTime flag set includes the current mode, Runtime while playing and
 * EditorTime otherwise, matching when any bit is shared.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class PlayTimeExtensions
	{
		public static bool IsSatisfied(this PlayTime playTime) => IsSatisfied(playTime, Application.isPlaying);

		public static bool IsSatisfied(this PlayTime playTime, bool isPlaying) => (playTime & GetPlayTime(isPlaying)) != 0;

		private static PlayTime GetPlayTime(bool isPlaying)
		{
			if (!isPlaying)
			{
				return PlayTime.EditorTime;
			}

			return PlayTime.Runtime;
		}
	}
}
