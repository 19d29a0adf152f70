using UnityEngine.Playables;

namespace ZaldeLix.Identifiable
{
	/// <summary>
	/// Wraps a Timeline PlayableDirector.
	/// </summary>
	public interface IControlledPlayableDirector : IController
	{
		double Duration { get; }

        DirectorWrapMode WrapMode { get; set; }

		PlayableAsset PlayableAsset { get; }

		/// <summary>
		/// Unity's playables PlayState, not the ZaldeLix enum of the same name.
		/// </summary>
		UnityEngine.Playables.PlayState State { get; }

        double Time { get; set; }

        DirectorUpdateMode UpdateMethod { get; set; }

        void Play();

        void Pause();

        void Resume();

        void Stop();
	}
}
