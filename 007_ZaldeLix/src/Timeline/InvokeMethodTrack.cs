/*
 * Timeline track bound to a MonoBehaviour. When its mixer is created, it hands the bound component
 * to each InvokeMethodClip on the track, then creates a mixer with inputCount inputs.
 */
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using ZaldeLix.Utility;

namespace ZaldeLix.Timeline
{
	[TrackColor(1f, 1f, 1f)]
	[TrackBindingType(typeof(MonoBehaviour))]
	[TrackClipType(typeof(InvokeMethodClip))]
	public class InvokeMethodTrack : TrackAsset
	{
		override public Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			// go must carry a PlayableDirector, or this line throws. The binding is null when none
			// is set or when it is not a MonoBehaviour, and that null is then given to the clips.
			var trackBinding = go.GetComponent<PlayableDirector> ().GetGenericBinding(this) as MonoBehaviour;

			foreach (var clip in GetClips ())
			{
				var invokeClip = clip.asset as InvokeMethodClip;
				// Clips are cast to InvokeMethodClip, the clip type that the TrackClipType
				// attribute declares for this track.
				invokeClip.TargetBehaviour = trackBinding;
			}
			return ScriptPlayable<InvokeMethodMixerBehaviour>.Create (graph, inputCount);
		}
	}
}
