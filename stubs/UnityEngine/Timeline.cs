// Stand-in for UnityEngine.Timeline (Unity Timeline package): tracks and clips as plain value holders, no playback.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
	[Flags]
	public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, All = 31 }

	public interface ITimelineClipAsset
	{
		ClipCaps clipCaps { get; }
	}

	public class TimelineClip
	{
		public Object asset { get; set; }
		public double start { get; set; }
		public double duration { get; set; }
	}

	public abstract class TrackAsset : PlayableAsset
	{
		/// <summary>
		/// No member shown adds to this list, so GetClips stays empty and CreatePlayable asks for
		/// zero inputs.
		/// </summary>
		private readonly List<TimelineClip> clips = new List<TimelineClip>();

		public IEnumerable<TimelineClip> GetClips() => clips;

		/// <summary>
		/// The graph and owner are ignored; the returned playable belongs to no graph.
		/// </summary>
		public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
		{
			var playable = new Playable();
			playable.SetInputCount(inputCount);
			return playable;
		}

		public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => CreateTrackMixer(graph, owner, clips.Count);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackColorAttribute : Attribute
	{
		public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
		public Color color { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TrackBindingTypeAttribute : Attribute
	{
		public TrackBindingTypeAttribute(Type type) { this.type = type; }
		public readonly Type type;
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TrackClipTypeAttribute : Attribute
	{
		public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
		public readonly Type inspectedType;
	}
}
