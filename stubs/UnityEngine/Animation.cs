// Stand-in for Unity animation (Unity engine: AnimationCurve/Keyframe, Animator, AnimatorStateInfo, StateMachineBehaviour, Animation, AnimationEvent): curves evaluate as in Unity; an Animator holds its parameters and layer weights, no clip is played.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	public partial struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}

		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	/// <summary>Keys joined by cubic Hermite segments, clamped outside the first and last key.</summary>
	[Serializable]
	public partial class AnimationCurve
	{
		List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		public Keyframe[] keys
		{
			get => m_Keys.ToArray();
			set => m_Keys = value.OrderBy(k => k.time).ToList();
		}

		public int length => m_Keys.Count;
		public Keyframe this[int index] => m_Keys[index];

		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));

		/// <summary>Adds a key in time order; -1 when a key already sits at that time.</summary>
		public int AddKey(Keyframe key)
		{
			if (m_Keys.Any(k => k.time == key.time))
				return -1;
			int index = m_Keys.FindIndex(k => k.time > key.time);
			if (index < 0) index = m_Keys.Count;
			m_Keys.Insert(index, key);
			return index;
		}

		public void RemoveKey(int index) => m_Keys.RemoveAt(index);

		/// <summary>
		/// Always clamps outside the first and last key and ignores weighted tangents, unlike
		/// Unity, which applies the curve's preWrapMode and postWrapMode.
		/// </summary>
		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 1;
			while (m_Keys[i].time < time) i++;
			Keyframe a = m_Keys[i - 1], b = m_Keys[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
			=> new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
			=> new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
	}

	public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
	public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime, Fixed = AnimatePhysics }

	public partial class AnimatorControllerParameter
	{
		public string name { get; set; }
		public int nameHash => Animator.StringToHash(name);
		public AnimatorControllerParameterType type { get; set; }
	}

	/// <summary>The state a layer is in; with no controller, the empty state.</summary>
	public partial struct AnimatorStateInfo
	{
		public int fullPathHash { get; set; }
		public int shortNameHash { get; set; }
		public float normalizedTime { get; set; }
		public float length { get; set; }
		public float speed { get; set; }
		public bool loop { get; set; }
		public bool IsName(string name) => fullPathHash == Animator.StringToHash(name) || shortNameHash == Animator.StringToHash(name);
	}

	public partial struct AnimatorTransitionInfo
	{
		public float normalizedTime { get; set; }
		public int userNameHash { get; set; }
	}

	public partial struct AnimatorClipInfo
	{
		public AnimationClip clip { get; set; }
		public float weight { get; set; }
	}

	public partial class AnimationClip : Object
	{
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public bool isLooping { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	/// <summary>Holds parameters, layer weights and the state each layer was told to play; no clip is evaluated.</summary>
	public partial class Animator : Behaviour
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
		readonly Dictionary<int, int> layerStates = new Dictionary<int, int>();

		public static int StringToHash(string name)
		{
			// Unity hashes names with CRC32; any stable hash serves the same purpose.
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(name ?? "");
			return (int)Crc32.Compute(bytes, 0, bytes.Length);
		}

		public float speed { get; set; } = 1f;
		public AnimatorUpdateMode updateMode { get; set; }
		public Vector3 deltaPosition => Vector3.zero;
		public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }
		public Quaternion deltaRotation => Quaternion.identity;
		public int layerCount => 0;
		public AnimatorControllerParameter[] parameters { get; set; } = new AnimatorControllerParameter[0];

		public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
		public void SetFloat(int id, float value) => floats[id] = value;
		/// <summary>
		/// The damped overloads set the value at once, unlike Unity, which moves it toward the
		/// target over dampTime.
		/// </summary>
		public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
		public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
		public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
		public void SetInteger(int id, int value) => ints[id] = value;
		public int GetInteger(string name) => GetInteger(StringToHash(name));
		public int GetInteger(int id) => ints.TryGetValue(id, out int v) ? v : 0;
		public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
		public void SetBool(int id, bool value) => bools[id] = value;
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
		/// <summary>
		/// A trigger stays set until ResetTrigger, unlike Unity, where a transition that uses the
		/// trigger clears it.
		/// </summary>
		public void SetTrigger(string name) => SetBool(name, true);
		public void SetTrigger(int id) => SetBool(id, true);
		public void ResetTrigger(string name) => SetBool(name, false);
		public void ResetTrigger(int id) => SetBool(id, false);

		public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
		public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
		/// <summary>
		/// Always -1, unlike Unity, which returns the index of a layer the controller has under
		/// that name.
		/// </summary>
		public int GetLayerIndex(string layerName) => -1;

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => layerStates[Math.Max(layer, 0)] = stateNameHash;
		/// <summary>
		/// Switches state at once with no blend, so IsInTransition stays false; Unity fades over
		/// the given duration.
		/// </summary>
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateName, layer);
		public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) => Play(stateHashName, layer);
		public bool HasState(int layerIndex, int stateID) => false;

		/// <summary>
		/// Only the hashes and speed are filled; normalizedTime and length stay 0 and never
		/// advance, unlike Unity, where they follow the playing clip.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			layerStates.TryGetValue(layerIndex, out int hash);
			return new AnimatorStateInfo { fullPathHash = hash, shortNameHash = hash, speed = speed };
		}

		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
		public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => default;
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];
		public bool IsInTransition(int layerIndex) => false;

		/// <summary>The state machine behaviours of type T on the controller; none without one.</summary>
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour => new T[0];

		public void StopPlayback() { }
	}

	/// <summary>A script on an Animator state; its callbacks come from the state machine, which does not run here.</summary>
	public abstract partial class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
	}

	public partial class AnimationEvent
	{
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public string stringParameter { get; set; }
		public float time { get; set; }
	}

	public partial class AnimationState
	{
		public string name { get; set; }
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float speed { get; set; } = 1f;
		public float length => clip != null ? clip.length : 0f;
		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	/// <summary>The legacy Animation component: clips by name; playing only records which clip is current.</summary>
	public partial class Animation : Behaviour, System.Collections.IEnumerable
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public WrapMode wrapMode { get; set; }
		public AnimationState this[string name] => states.TryGetValue(name, out AnimationState s) ? s : null;

		/// <summary>
		/// isPlaying stays true until Stop, unlike Unity, which clears it when a clip that does not
		/// loop ends.
		/// </summary>
		public bool Play() => isPlaying = clip != null;
		public bool Play(string animation) => isPlaying = states.ContainsKey(animation);
		public void Stop() => isPlaying = false;
		public System.Collections.IEnumerator GetEnumerator() => states.Values.GetEnumerator();
	}
}
