/*
 * Keeps one persistent audio component that wraps each audio mixer listed in a resource asset in a
 * ControlledAudioMixer and routes snapshot requests to the matching wrapper. The instance is
 * either claimed in Start or found or created lazily through Instance. Initialize builds the
 * wrapper array and moves the object under the persistent manager root. Each frame, Update records
 * the audio DSP clock and ticks every wrapper. Saving and loading state walk the same array in the
 * same order, so writer and reader line up only while the mixer list is unchanged.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;

namespace ZaldeLix.LegacyManagers
{
	public class AudioManager : StateBehaviour
	{
		#region Constants

		/// <summary>
		/// Format string for Debug.LogErrorFormat; {0} receives the snapshot name when no wrapper
		/// owns that snapshot's mixer.
		/// </summary>
		private const string MISSING_CONTROLLED_AUDIO_MIXER = "Could not find controlled audio mixer for {0}";

		/// <summary>
		/// Relative path handed to Resources.Load, so the collection asset must sit at this path
		/// under a Resources folder.
		/// </summary>
		public const string AUDIO_MIXER_INFO_COLLECTION_RESOURCES_PATH = "AudioManager/AudioMixers";

		#endregion

		#region Fields

		private static AudioManager instance;

		/// <summary>
		/// DSP clock sampled once per Update, so every caller during the rest of the frame reads
		/// one shared value instead of the live, advancing AudioSettings.dspTime.
		/// </summary>
		private double frameDspTime;

		/// <summary>
		/// Filled by Initialize with one wrapper per entry of the resource collection, in the same
		/// order; it holds an empty array rather than null when the asset is absent.
		/// </summary>
		private ControlledAudioMixer[] controlledAudioMixers;

		#endregion

		#region Properties

		/// <summary>
		/// Reading this can create the manager: EnsureExistence finds or spawns it and initializes
		/// it on first access.
		/// </summary>
		public static AudioManager Instance
		{
			get
			{
				EnsureExistence();
				return instance;
			}
		}

		/// <summary>
		/// Goes through Instance, so even reading the clock guarantees the manager exists.
		/// </summary>
		public static double FrameDspTime => Instance.frameDspTime;

		#endregion

		#region Monobehaviour Functions

		/// <summary>
		/// When EnsureExistence has already cached this component, neither branch runs, so
		/// Initialize is not repeated. A second copy removes only this component, not its
		/// GameObject.
		/// </summary>
		protected override void Start()
		{
			if (instance == null)
			{
				instance = this;
				Initialize();
			}
			else if (instance != this)
			{
				Debug.LogWarning("Multiple Audio Manager Managers in scene.");
				Destroy(this);
			}
		}

		private void Update()
		{
			frameDspTime = AudioSettings.dspTime;
			UpdateControlledAudioMixers();
		}

		private void UpdateControlledAudioMixers()
		{
			// Relies on Initialize having filled the array, which Start or EnsureExistence does
			// before the first Update.
			foreach(ControlledAudioMixer controlledAudioMixer in controlledAudioMixers)
			{
				controlledAudioMixer.Update();
			}
		}

		#endregion

		#region IIdentifiable Implementation

		public override short Identifier => (short)Identifiable.Identifier.AudioManager;

		public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.Managed;

		#endregion

		#region Instance Creation

		/// <summary>
		/// Lookup order is the cached instance, then any AudioManager in loaded scenes, then a new
		/// GameObject carrying the component. The chosen one is cached and initialized here, which
		/// is why its Start later finds instance == this and does nothing.
		/// </summary>
		public static void EnsureExistence()
		{
			if(AudioManager.instance != null)
				return;

			var instance = FindObjectOfType<AudioManager>();
			if(instance == null)
			{
				var audioManagerObject = new GameObject(typeof(AudioManager).Name, typeof(AudioManager));
				instance = audioManagerObject.GetComponent<AudioManager>();
			}

			AudioManager.instance = instance;

			instance.Initialize();
		}

		private void Initialize()
		{
			frameDspTime = AudioSettings.dspTime;
			controlledAudioMixers = GetControlledAudioMixers();

			// The persistent root is marked DontDestroyOnLoad, so parenting under it keeps the
			// manager alive across scene loads.
			var managersRoot = ManagerRoot.PersistentRoot;
			transform.parent = managersRoot;
		}

		#endregion

		#region Controlled Audio Mixer Management

		/// <summary>
		/// The array length matches the collection; for example, a collection of three infos yields
		/// wrappers at indexes 0 to 2, each built from the info at the same index.
		/// </summary>
		private ControlledAudioMixer[] GetControlledAudioMixers()
		{
			var audioMixerInfoCollection = GetAudioMixerInfoCollection();
			var controlledAudioMixers = new ControlledAudioMixer[audioMixerInfoCollection.Length];

			for (int i = 0; i < controlledAudioMixers.Length; i++)
			{
				controlledAudioMixers[i] = new ControlledAudioMixer(audioMixerInfoCollection[i]);
			}

			return controlledAudioMixers;
		}

		/// <summary>
		/// Falls back to an empty array when the asset cannot be loaded or its list is null, so
		/// callers can loop without null checks.
		/// </summary>
		private AudioMixerInfo[] GetAudioMixerInfoCollection()
		{
			var audioMixerCollection = Resources.Load<AudioMixerInfoCollection>(AUDIO_MIXER_INFO_COLLECTION_RESOURCES_PATH);

			if(audioMixerCollection != null && audioMixerCollection.audioMixers != null)
				return audioMixerCollection.audioMixers;

			return new AudioMixerInfo[0];
		}

		/// <summary>
		/// Linear search by mixer reference; returns null when no wrapper holds that mixer, and
		/// every caller below logs and returns a default in that case.
		/// </summary>
		public ControlledAudioMixer GetControlledAudioMixer(AudioMixer audioMixer)
		{
			foreach(ControlledAudioMixer controlledAudioMixer in controlledAudioMixers)
			{
				if(controlledAudioMixer.AudioMixer == audioMixer)
				{
					return controlledAudioMixer;
				}
			}

			return null;
		}

		#endregion

		#region Transitioning AudioMixerSnapshots

		public static void TransitionTo(AudioMixerSnapshot snapshot, float timeToReach)
		{
			Instance.TransitionToInternal(snapshot, timeToReach);
		}
		private void TransitionToInternal(AudioMixerSnapshot snapshot, float timeToReach)
		{
			// The snapshot's own mixer selects the wrapper, so a snapshot from a mixer missing
			// from the resource collection lands in the error branch.
			var controlledAudioMixer = GetControlledAudioMixer(snapshot.audioMixer);

			if(controlledAudioMixer == null)
			{
				Debug.LogErrorFormat(MISSING_CONTROLLED_AUDIO_MIXER, snapshot.name);
				return;
			}

			controlledAudioMixer.TransitionTo(snapshot, timeToReach);
		}

		public static bool IsInSnapshot(AudioMixerSnapshot snapshot)
		{
			return Instance.IsInSnapshotInternal(snapshot);
		}
		private bool IsInSnapshotInternal(AudioMixerSnapshot snapshot)
		{
			var controlledAudioMixer = GetControlledAudioMixer(snapshot.audioMixer);

			if(controlledAudioMixer == null)
			{
				Debug.LogErrorFormat(MISSING_CONTROLLED_AUDIO_MIXER, snapshot.name);
				// A snapshot whose mixer is not managed is reported as not active.
				return false;
			}

			return controlledAudioMixer.IsInSnapshot(snapshot);
		}

		public static float GetTransitionProgressTowards(AudioMixerSnapshot snapshot)
		{
			return Instance.GetTransitionProgressTowardsInternal(snapshot);
		}
		private float GetTransitionProgressTowardsInternal(AudioMixerSnapshot snapshot)
		{
			var controlledAudioMixer = GetControlledAudioMixer(snapshot.audioMixer);

			if(controlledAudioMixer == null)
			{
				Debug.LogErrorFormat(MISSING_CONTROLLED_AUDIO_MIXER, snapshot.name);
				// Progress falls back to 0 when the mixer is not managed.
				return 0;
			}

			return controlledAudioMixer.GetTransitionProgressTowards(snapshot);
		}

		#endregion

		#region StateBehaviour Implementation

		/// <summary>
		/// Reads each wrapper's state in array order with no per-mixer key, so it must mirror
		/// GetState's order over the same collection.
		/// </summary>
		public override void SetState(IReader reader)
		{
			foreach(ControlledAudioMixer controlledAudioMixer in controlledAudioMixers)
			{
				controlledAudioMixer.SetState(reader);
			}
		}

		public override void GetState(IWriter writer)
		{
			foreach(ControlledAudioMixer controlledAudioMixer in controlledAudioMixers)
			{
				controlledAudioMixer.GetState(writer);
			}
		}

		/// <summary>
		/// Adds no entries; the builder comes back unchanged.
		/// </summary>
		public override StringBuilder ErrorCheck(StringBuilder builder)
		{
			return builder;
		}

		#endregion
	}
}
