// Stand-in for UnityEngine.Playables (Unity engine: Playables API, PlayableDirector): plain value holders; a director's time only moves when set, no graph is evaluated.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
	public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
	public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
	public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

	public struct FrameData
	{
		public float deltaTime { get; set; }
		public float weight { get; set; }
	}

	public class PlayableGraph
	{
	}

	public interface IPlayable
	{
	}

	public interface IPlayableAsset
	{
		Playable CreatePlayable(PlayableGraph graph, GameObject owner);
		double duration { get; }
	}

	public interface IPlayableBehaviour
	{
		void OnPlayableCreate(Playable playable);
		void OnBehaviourPlay(Playable playable, FrameData info);
		void ProcessFrame(Playable playable, FrameData info, object playerData);
	}

	/// <summary>A node of a graph: its inputs and their weights.</summary>
	public class Playable : IPlayable
	{
		internal readonly List<Playable> inputs = new List<Playable>();
		internal readonly List<float> weights = new List<float>();

		/// <summary>
		/// This is a null reference here; in Unity, Playable is a struct and Null is an invalid
		/// Playable value.
		/// </summary>
		public static Playable Null => null;

		public int GetInputCount() => inputs.Count;
		public Playable GetInput(int inputPort) => inputs[inputPort];
		public float GetInputWeight(int inputIndex) => weights[inputIndex];

		public void SetInputCount(int count)
		{
			while (inputs.Count < count) { inputs.Add(null); weights.Add(0f); }
			while (inputs.Count > count) { inputs.RemoveAt(inputs.Count - 1); weights.RemoveAt(weights.Count - 1); }
		}

		public void SetInput(int index, Playable input, float weight) { inputs[index] = input; weights[index] = weight; }
	}

	public class ScriptPlayable<T> : Playable where T : class, IPlayableBehaviour, new()
	{
		private T behaviour;

		public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
		{
			var playable = new ScriptPlayable<T> { behaviour = new T() };
			playable.SetInputCount(inputCount);
			playable.behaviour.OnPlayableCreate(playable);
			return playable;
		}

		/// <summary>Like Unity, the template's public fields are copied into a new behaviour.</summary>
		public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
		{
			var playable = Create(graph, inputCount);
			if (template != null)
				foreach (var field in typeof(T).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
					field.SetValue(playable.behaviour, field.GetValue(template));
			return playable;
		}

		public T GetBehaviour() => behaviour;
	}

	public abstract class PlayableBehaviour : IPlayableBehaviour
	{
		public virtual void OnPlayableCreate(Playable playable) { }
		public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
		public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
	}

	public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
	{
		public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
		/// <summary>
		/// This gives zero when a subclass doesn't override it; Unity's default is positive
		/// infinity.
		/// </summary>
		public virtual double duration => 0;
	}

	public class PlayableDirector : Behaviour
	{
		private readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();

		public PlayableAsset playableAsset { get; set; }
		public DirectorWrapMode extrapolationMode { get; set; }
		public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
		public double time { get; set; }
		public double duration => playableAsset != null ? playableAsset.duration : 0;
		public PlayState state { get; private set; }

		public void Play() { state = PlayState.Playing; }
		public void Pause() { state = PlayState.Paused; }
		public void Resume() { state = PlayState.Playing; }
		public void Stop() { state = PlayState.Paused; time = 0; }

		public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var value) ? value : null;
		public void SetGenericBinding(Object key, Object value) { bindings[key] = value; }
	}
}
