/*
 * Keeps the game's mixer in step with the current situation. An ordered queue of snapshot states
 * is scanned, and the first entry whose flags match the combat mode (Action during combat, Idle
 * otherwise) drives the mixer snapshot and an optional looping source. The source being replaced
 * is faded out over DSP time in Update. A separate priority table lets the clip with the lowest
 * priority value silence earlier ones. The singleton is found in the scene or created on demand,
 * and Initialize must run before the queue or source table is touched. GetState and SetState save
 * and restore the queue, current and last states in one fixed order.
 */
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.LegacyManagers;
using UnityEngine;
using UnityEngine.Audio;
using ZaldeLix.Utility;

namespace ZaldeLix.Audio
{
    /// <summary>
    /// Manager that handles global audio related processes; such as mixer snapshot changes and prioritized clips.
    /// </summary>
    public sealed class DeprecatedAudioManager : ErrorLessStateBehaviour
    {
        #region Dsp Time
        /// <summary>
        /// Cached AudioSettings.dspTime and the frame it was read on; DspTime refreshes both on the
        /// first read of a new frame, so every read within one frame returns the same value.
        /// </summary>
        private static double currentDspTime;
        private static int currentDspTimeFrame;
        /// <summary>
        /// The AudioManager's cache of Time.dspTime - lessens the amount of Unity calls.
        /// </summary>
        public static double DspTime
        {
            get
            {
                int frame = Time.frameCount;
                bool shouldUpdate = currentDspTimeFrame != frame;

                if (shouldUpdate)
                {
                    currentDspTime = AudioSettings.dspTime;
                    currentDspTimeFrame = frame;
                }

                return currentDspTime;
            }
        }
        #endregion

        #region Instance Management
        private static DeprecatedAudioManager instance;
        /// <summary>
        /// True while CreateManager is being awaited, which stops EnsureExistence from starting a
        /// second creation; during that window instance is still null, so Instance returns null.
        /// </summary>
        private static bool creatingInstance;

        /// <summary>
        /// The internal reference to the AudioManager object.
        /// </summary>
        public static DeprecatedAudioManager Instance
        {
            get
            {
                EnsureExistence();
                return instance;
            }
        }

        /// <summary>
        /// Ensures that the audio manager exists - or it instantiates it.
        /// </summary>
        public static void EnsureExistence()
        {
            // Returns when a manager exists or one is already being created, so at most one
            // asynchronous creation runs.
            if (instance != null || creatingInstance)
            {
                return;
            }

            InstantiateManagerAsync();
        }

        /// <summary>
        /// Prefers a manager already in the scene and only awaits ManagerManager.CreateManager when
        /// none is found; because it is async void, EnsureExistence returns before creation
        /// finishes.
        /// </summary>
        private static async void InstantiateManagerAsync()
        {
            DeprecatedAudioManager audioManager = UnityEngine.Object.FindObjectOfType<DeprecatedAudioManager>();
            if (audioManager == null)
            {
                creatingInstance = true;
                try
                {
                    audioManager = await ManagerManager.CreateManager<DeprecatedAudioManager>();
                }
                finally
                {
                    // Reset in finally so a failed creation does not leave later calls permanently
                    // blocked.
                    creatingInstance = false;
                }
            }

            // A scene manager found here is initialized now; when its Start runs afterwards it
            // sees instance == this and skips a second Initialize.
            instance = audioManager;
            audioManager.Initialize();
        }

        /// <summary>
        /// Bool indicating if there is an instance of the AudioManager
        /// </summary>
        public static bool HasInstance
        {
            get
            {
                return instance != null;
            }
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Internal Initilization.
        /// </summary>
        private void Initialize()
        {
            transform.SetParent(ManagerRoot.SceneRoot);
            // The source table and save buffer are created before RegisterOwnAudioSources runs,
            // which needs the table.
            audioSources = new Dictionary<short, ControlledAudioSource>();
            stateBuffer = new List<AudioMixerSnapshotState>();

            // Combat changes only re-evaluate the mixer in game-world levels; elsewhere the mode
            // is still read from CombatManager, but only when something else calls
            // UpdateAudioMixer.
            if (SceneManager.IsLevelInGameWorld())
            {
                CombatManager.CombatChanged += CombatChanged;
            }

            // The queue is rebuilt with the defaults before any mixer update, so UpdateAudioMixer
            // has candidates to scan.
            audioMixerSnapshotStateQueue = new OrderedList<AudioMixerSnapshotState>();
            defaultSnapshots = this.defaultSnapshotHolder.Defaults;
            EnqueueDefaultSnapshots();

            RegisterOwnAudioSources();

            // Infinity as the threshold means any positive clip priority can register until a clip
            // lowers it.
            this.currentPriority = float.PositiveInfinity;
            this.SafeUpdateAudioMixer();
        }

        /// <summary>
        /// While the game is paused, the mixer update is postponed until the next unpause instead
        /// of running now.
        /// </summary>
        private void SafeUpdateAudioMixer()
        {
            if (TimeManager.IsPaused)
            {
                TimeManager.PauseStateChanged += this.UnsubscribePauseChangedAndUpdate;
                return;
            }

            this.UpdateAudioMixer();
        }

        /// <summary>
        /// Handles only the unpause event and removes itself at that point, so each postponed
        /// update runs once.
        /// </summary>
        private void UnsubscribePauseChangedAndUpdate(bool isPaused)
        {
            if (!isPaused)
            {
                TimeManager.PauseStateChanged -= this.UnsubscribePauseChangedAndUpdate;
                this.UpdateAudioMixer();
            }
        }

        private void RegisterOwnAudioSources()
        {
            foreach (ControlledAudioSource controlledAudioSource in GetComponentsInChildren<ControlledAudioSource>())
            {
                this.RegisterInternal(controlledAudioSource);
            }
        }

        /// <summary>
        /// Defaults are re-added whenever the queue is cleared (Initialize and SetState), since
        /// GetState never saves them.
        /// </summary>
        private void EnqueueDefaultSnapshots()
        {
            for (int i = 0; i < defaultSnapshots.Length; i++)
            {
                audioMixerSnapshotStateQueue.Add(defaultSnapshots[i]);
            }
        }


        /// <summary>
        /// A duplicate destroys only this component, not its GameObject.
        /// </summary>
        protected override void Start()
        {
            StartSetup();

            if (instance == null)
            {
                StartSetup();
                instance = this;
                Initialize();
            }
            else if (instance != this)
            {
                UnityExtensions.Warning(this, "Multiple Audio Managers in scene.");
                Destroy(this);
            }
        }
        #endregion

        #region Properties and Fields
        public override short Identifier
        {
            get
            {
                return (short)global::Identifier.AudioManager;
            }
        }

        /// <summary>
        /// Returns the current state's source only when that state has useAudioSource set; the
        /// audioSource field, by contrast, is assigned by TransitionTo regardless of that flag.
        /// </summary>
        private ControlledAudioSource AudioSource
        {
            get
            {
                if (this.currentAudioMixerSnapshotState && this.currentAudioMixerSnapshotState.useAudioSource)
                {
                    return this.currentAudioMixerSnapshotState.audioSource;
                }

                return null;
            }
        }

        /// <summary>
        /// The outgoing state's source, the one Update fades and then stops.
        /// </summary>
        private ControlledAudioSource LastAudioSource
        {
            get
            {
                if (this.lastAudioMixerSnapshotState && this.lastAudioMixerSnapshotState.useAudioSource)
                {
                    return this.lastAudioMixerSnapshotState.audioSource;
                }

                return null;
            }
        }

        /// <summary>
        /// Compared bitwise against each queued state's snapshotState in UpdateAudioMixer, so a
        /// state flagged with both Idle and Action matches in either mode.
        /// </summary>
        public AudioManagerSnapshotState CurrentManagerSnapshotState
        {
            get
            {
                if (CombatManager.InCombat)
                {
                    return AudioManagerSnapshotState.Action;
                }

                return AudioManagerSnapshotState.Idle;
            }
        }

        public AudioMixerSnapshotState CurrentAudioMixerSnapshotState
        {
            get
            {
                return this.currentAudioMixerSnapshotState;
            }
        }
        #endregion

        public AudioMixer mixer;
        public PlayOnceAudioSource playOncePrefab;
        public AudioDefaultSnapshots defaultSnapshotHolder;

        /// <summary>
        /// Lowest priority value among the registered prioritized clips, or positive infinity when
        /// none are registered.
        /// </summary>
        [ReadOnly]
        public float currentPriority;
        /// <summary>
        /// When true, a clip whose priority equals currentPriority joins the playing set instead of
        /// overruling it.
        /// </summary>
        public bool playSameClipPriorities;
        private ControlledAudioSource audioSource;
        private OrderedList<AudioMixerSnapshotState> audioMixerSnapshotStateQueue;
        private List<AudioMixerSnapshotState> stateBuffer;
        private List<PrioritizedAudioClip> prioritizedClips = new List<PrioritizedAudioClip>();
        private AudioMixerSnapshotState currentAudioMixerSnapshotState;
        /// <summary>
        /// DSP time at which the last source is stopped; positive infinity means no stop is
        /// pending.
        /// </summary>
        private double delayedStopTime;
        private AudioMixerSnapshotState lastAudioMixerSnapshotState;
        private Dictionary<short, ControlledAudioSource> audioSources;
        private AudioMixerSnapshotState[] defaultSnapshots;

        private const int MAX_FRAMES_WITHOUT_DSP_UPDATE = 7;
        private const float MAX_REAL_TIME_WITHOUT_DSP_UPDATE = .2f;

        #region Flow Control Methods
        /// <summary>
        /// Fades the last source across the window from delayedStopTime minus its out duration up
        /// to delayedStopTime. Example: stop at 10 and out duration 2 give volume 1 at DSP time 8,
        /// 0.5 at 9 and 0 at 10; the source is then stopped and the timer cleared.
        /// </summary>
        private void Update()
        {
            if (LastAudioSource)
            {
                LastAudioSource.Volume = 1 - SafeInverseLerp(delayedStopTime - lastAudioMixerSnapshotState.audioSourceTransitionOutDuration, delayedStopTime, DspTime);
            }

            if (DspTime > delayedStopTime)
            {
                if (LastAudioSource)
                {
                    LastAudioSource.Stop();
                }
                delayedStopTime = double.PositiveInfinity;
            }
        }
        #endregion

        #region Audio Source Management
        /// <summary>
        /// Error and EmptyIdentifier sources are logged and refused, the ignore-type identifiers
        /// are skipped silently, and every other source goes to the instance, creating the manager
        /// if needed.
        /// </summary>
        public static void Register(ControlledAudioSource controlledAudioSource)
        {
            switch ((global::Identifier)controlledAudioSource.identifier)
            {
                case global::Identifier.Error:
                case global::Identifier.EmptyIdentifier:
                {
                    Log.Error(controlledAudioSource, "Attempted to register controlled audio source with id {0}", controlledAudioSource.identifier);
                    return;
                }
                case global::Identifier.Ignore:
                case global::Identifier.IgnoreButSave:
                case global::Identifier.SceneAudioManagerIdleSnapshotClockWorkControlledAudioSource:
                case global::Identifier.SceneAudioManagerActionSnapshotClockWorkControlledAudioSource:
                {
                    return;
                }
            }


            Instance.RegisterInternal(controlledAudioSource);
        }

        /// <summary>
        /// Non-negative ids must be unique: registering the same object again does nothing, and a
        /// different object with a taken id is logged while the first keeps the slot. With a
        /// negative id, such as -3, the newer source replaces the older one.
        /// </summary>
        private void RegisterInternal(ControlledAudioSource controlledAudioSource)
        {
            if (this.audioSources.ContainsKey(controlledAudioSource.identifier))
            {
                if (controlledAudioSource.identifier >= 0)
                {
                    ControlledAudioSource existingControlledAudioSource = this.audioSources[controlledAudioSource.identifier];

                    if (existingControlledAudioSource != controlledAudioSource)
                    {
                        Log.Error(controlledAudioSource, "Attempted to register controlled audio source with already used id {0} (used by {1})",
                            controlledAudioSource.identifier, existingControlledAudioSource.name);
                    }

                    return;
                }

                this.audioSources.Remove(controlledAudioSource.identifier);
            }

            this.audioSources.Add(controlledAudioSource.identifier, controlledAudioSource);
        }
        #endregion

        private void CombatChanged(CombatChangedEventArgs eventArgs)
        {
            UpdateAudioMixer();
        }

        #region Audio Mixer Callbacks and Control
        /// <summary>
        /// Removing before adding keeps a single copy of the state in the queue, at the place Add
        /// assigns it; the mixer is then re-evaluated.
        /// </summary>
        public void AddAudioMixerSnapshotState(AudioMixerSnapshotState audioMixerSnapshotState)
        {
            if (audioMixerSnapshotState == null)
            {
                return;
            }

            this.audioMixerSnapshotStateQueue.Remove(audioMixerSnapshotState);

            this.audioMixerSnapshotStateQueue.Add(audioMixerSnapshotState);
            UpdateAudioMixer();
        }
        /// <summary>
        /// Calls Remove until it returns false, so every copy of the state leaves the queue, and
        /// then re-evaluates the mixer.
        /// </summary>
        public void RemoveAudioMixerSnapshotState(AudioMixerSnapshotState audioMixerSnapshotState)
        {
            bool removed;
            do
            {
                removed = this.audioMixerSnapshotStateQueue.Remove(audioMixerSnapshotState);
            }
            while (removed);
            UpdateAudioMixer();
        }

        /// <summary>
        /// The first queued entry whose flags match the current mode wins; if none match, the mixer
        /// and current state stay as they are.
        /// </summary>
        public void UpdateAudioMixer()
        {
            AudioManagerSnapshotState snapshotState = CurrentManagerSnapshotState;

            for (int i = 0; i < this.audioMixerSnapshotStateQueue.Count; i++)
            {
                AudioMixerSnapshotState audioMixerSnapshotState = this.audioMixerSnapshotStateQueue[i];
                if ((audioMixerSnapshotState.snapshotState & snapshotState) != 0)
                {
                    TransitionTo(audioMixerSnapshotState, false);
                    break;
                }
            }
        }

        public static void SetVolume(string parameter, float volume)
        {
            if (Instance.mixer != null)
            {
                Instance.mixer.SetFloat(parameter, volume);
            }
        }

        /// <summary>
        /// Unforced calls for the state that is already current do nothing. Forced calls switch the
        /// snapshot instantly. Source handling runs only when the state uses a source or its flags
        /// differ from the current state's.
        /// </summary>
        private void TransitionTo(AudioMixerSnapshotState audioMixerSnapshotState, bool force)
        {
            if (!force && audioMixerSnapshotState == this.currentAudioMixerSnapshotState)
            {
                return;
            }

            if (audioMixerSnapshotState.snapshot != null)
            {
                audioMixerSnapshotState.snapshot.TransitionTo(force ? 0 : audioMixerSnapshotState.transitionDurationIn);
            }

            if (audioMixerSnapshotState.useAudioSource || audioMixerSnapshotState.snapshotState != (this.currentAudioMixerSnapshotState == null ? 0 : this.currentAudioMixerSnapshotState.snapshotState))
            {

                // The source changes when the state brings a different source or its own source
                // has stopped; a fade still in progress on the previous last source is cut off by
                // the Stop below.
                if (audioMixerSnapshotState.audioSource != this.audioSource || (audioMixerSnapshotState.audioSource != null && !audioMixerSnapshotState.audioSource.IsPlaying))
                {
                    if (this.LastAudioSource)
                    {
                        this.LastAudioSource.Stop();
                    }

                    if (audioMixerSnapshotState != this.currentAudioMixerSnapshotState)
                    {
                        // The current state becomes the one being faded out, and its stop time is
                        // the longer of the new fade-in and the old fade-out. Example: at DSP time
                        // 5, with fade-in 1 and fade-out 3, the stop lands at 8.
                        this.lastAudioMixerSnapshotState = this.currentAudioMixerSnapshotState;
                        this.delayedStopTime = DspTime + Mathf.Max(audioMixerSnapshotState.transitionDurationIn,
                           this.currentAudioMixerSnapshotState != null ? this.currentAudioMixerSnapshotState.audioSourceTransitionOutDuration : float.NegativeInfinity);
                    }
                    else
                    {
                        // Re-entering the same state, as a forced transition does, leaves nothing
                        // to fade out.
                        this.lastAudioMixerSnapshotState = null;
                    }

                    this.audioSource = audioMixerSnapshotState.audioSource;

                    if (audioMixerSnapshotState.useAudioSource && this.audioSource != null && !this.audioSource.IsPlaying)
                    {
                        this.audioSource.Play();
                    }
                }
            }

            // Set even when the source branch is skipped, so later unforced calls treat this state
            // as active.
            this.currentAudioMixerSnapshotState = audioMixerSnapshotState;
        }
        #endregion
        /// <summary>
        /// Runs after a load, directly or on level fade-in. The forced transition re-applies the
        /// restored snapshot and source at once, and UpdateAudioMixer then picks the state matching
        /// the current combat mode.
        /// </summary>
        private void ActivateLoadedState()
        {
            SceneManager.OnLevelFadeIn -= ActivateLoadedState;

            if (this.currentAudioMixerSnapshotState)
            {
                TransitionTo(this.currentAudioMixerSnapshotState, true);
            }

            UpdateAudioMixer();
        }

        #region State
        /// <summary>
        /// Reads in the same order GetState writes: a one-byte count, that many state ids, then the
        /// current and last states, each followed by its source state when it uses one. Prioritized
        /// clips are dropped without being told they were overruled.
        /// </summary>
        public override void SetState(State.IReader reader)
        {
            this.prioritizedClips.Clear();
            this.currentPriority = float.PositiveInfinity;

            this.audioMixerSnapshotStateQueue.Clear();
            EnqueueDefaultSnapshots();

            int snapshotCount = reader.ReadByte();

            for (int i = 0; i < snapshotCount; i++)
            {
                AudioMixerSnapshotState audioMixerSnapshotState = ReadAudioMixerSnapshotState(reader);
                //this should always be there because we never should save(and register) state, that should be ignored by state system
                if (audioMixerSnapshotState != null)
                {
                    this.audioMixerSnapshotStateQueue.Add(audioMixerSnapshotState);
                }
                else
                {
                    Debug.LogError("Unable to read snapshot state");
                }
            }

            // The sources of the states active before the load are stopped before those fields are
            // replaced.
            StopSnapshotAudio(this.currentAudioMixerSnapshotState);
            StopSnapshotAudio(this.lastAudioMixerSnapshotState);

            AudioMixerSnapshotState currentSnapshotState = ReadAudioMixerSnapshotStateIncludeAudio(reader);
            // A null id leaves the current state as it was before the load; the same holds for the
            // last state below.
            if (currentSnapshotState != null)
            {
                this.currentAudioMixerSnapshotState = currentSnapshotState;
            }

            AudioMixerSnapshotState lastSnapshotState = ReadAudioMixerSnapshotStateIncludeAudio(reader);
            if (lastSnapshotState != null)
            {
                this.lastAudioMixerSnapshotState = lastSnapshotState;
            }

            // During a scene change the reactivation waits for the level fade-in.
            if (SceneManager.IsChangingScene)
            {
                SceneManager.OnLevelFadeIn += ActivateLoadedState;
            }
            else
            {
                ActivateLoadedState();
            }
        }

        /// <summary>
        /// Saves only the entries that are neither defaults nor ignored by their identifier, since
        /// defaults are re-added on load. The buffer is reused and cleared after writing.
        /// </summary>
        public override void GetState(State.IWriter writer)
        {
            for (int i = 0; i < this.audioMixerSnapshotStateQueue.Count; i++)
            {
                AudioMixerSnapshotState audioMixerSnapshotState = this.audioMixerSnapshotStateQueue[i];
                if (!this.defaultSnapshots.Contains(audioMixerSnapshotState) && !audioMixerSnapshotState.IgnoreIdentifier())
                {
                    this.stateBuffer.Add(audioMixerSnapshotState);
                }
            }

            writer.WriteByte(this.stateBuffer.Count);
            for (int i = 0; i < this.stateBuffer.Count; i++)
            {
                WriteAudioMixerSnapshotState(this.stateBuffer[i], writer);
            }

            WriteAudioMixerSnapshotStateIncludeAudio(this.currentAudioMixerSnapshotState, writer);
            WriteAudioMixerSnapshotStateIncludeAudio(this.lastAudioMixerSnapshotState, writer);

            this.stateBuffer.Clear();
        }
        #region Static Utility
        private static void StopSnapshotAudio(AudioMixerSnapshotState audioMixerSnapshotState)
        {
            if (audioMixerSnapshotState && audioMixerSnapshotState.audioSource)
            {
                audioMixerSnapshotState.audioSource.Stop();
            }
        }

        /// <summary>
        /// Writes the state's identifier, or NULL_ID for null, which ReadAudioMixerSnapshotState
        /// turns back into null. The return value tells whether a real state was written.
        /// </summary>
        public static bool WriteAudioMixerSnapshotState(AudioMixerSnapshotState audioMixerSnapshotState, State.IWriter writer)
        {
            if (audioMixerSnapshotState != null)
            {
                writer.Write(audioMixerSnapshotState.Identifier);
                return true;
            }

            writer.Write((short)global::Identifier.NULL_ID);
            return false;
        }

        /// <summary>
        /// The source state is written only after a real id and only when the state uses a source.
        /// The reader checks the same condition, so the two stay aligned.
        /// </summary>
        private void WriteAudioMixerSnapshotStateIncludeAudio(AudioMixerSnapshotState audioMixerSnapshotState, State.IWriter writer)
        {
            if (WriteAudioMixerSnapshotState(audioMixerSnapshotState, writer))
            {
                if (audioMixerSnapshotState.useAudioSource && audioMixerSnapshotState.audioSource != null)
                {
                    audioMixerSnapshotState.audioSource.GetState(writer);
                }
            }
        }

        /// <summary>
        /// Error, NULL_ID and EmptyIdentifier all read back as null; any other id is looked up
        /// through IdentifiableManager.
        /// </summary>
        public static AudioMixerSnapshotState ReadAudioMixerSnapshotState(State.IReader reader)
        {
            short id = reader.ReadInt16();

            if ((global::Identifier)id == global::Identifier.Error || (global::Identifier)id == global::Identifier.NULL_ID || (global::Identifier)id == global::Identifier.EmptyIdentifier)
            {
                return null;
            }

            return IdentifiableManager.Get<AudioMixerSnapshotState>(id);
        }

        private AudioMixerSnapshotState ReadAudioMixerSnapshotStateIncludeAudio(State.IReader reader)
        {
            AudioMixerSnapshotState audioMixerSnapshotState = ReadAudioMixerSnapshotState(reader);

            if (audioMixerSnapshotState != null)
            {
                if (audioMixerSnapshotState.useAudioSource && audioMixerSnapshotState.audioSource != null)
                {
                    audioMixerSnapshotState.audioSource.SetState(reader);
                }
            }

            return audioMixerSnapshotState;
        }
        #endregion
        #endregion

        /// <summary>
        /// During a scene change every clip may play; otherwise its priority value must not exceed
        /// currentPriority.
        /// </summary>
        public static bool CanPlay(PrioritizedAudioClip clip)
        {
            return SceneManager.IsChangingScene || clip.priority <= Instance.currentPriority;
        }

        /// <summary>
        /// Register new playing audio.
        /// </summary>
        /// <returns>True if successfully registered audio, else false.</returns>
        public static bool RegisterPlaying(PrioritizedAudioClip clip)
        {
            // During a scene change the clip counts as registered but is not tracked.
            return SceneManager.IsChangingScene || Instance.RegisterPlayingInternal(clip);
        }

        /// <summary>
        /// Register new playing audio.
        /// </summary>
        /// <returns>True if successfully registered audio, else false.</returns>
        public bool RegisterPlayingInternal(PrioritizedAudioClip clip)
        {
            //special priority for non prioritized clips
            if (clip.priority <= 0.0f)
            {
                // Clips with zero or negative priority bypass the table entirely and are never
                // tracked.
                return true;
            }

            // Example: with currentPriority 5, a clip of 3 overrules every tracked clip and
            // becomes the only entry with priority 3. A clip of 5 joins the set when
            // playSameClipPriorities is set, and a clip of 7 is refused.
            if (clip.priority <= this.currentPriority)
            {
                if (!this.playSameClipPriorities || clip.priority != this.currentPriority)
                {

                    for (int i = 0; i < this.prioritizedClips.Count; i++)
                    {
                        this.prioritizedClips[i].PriorityOverruled();
                    }

                    this.prioritizedClips.Clear();
                    this.currentPriority = clip.priority;
                }

                this.prioritizedClips.Add(clip);
                return true;
            }

            return false;
        }

        public static bool UnRegisterPlaying(PrioritizedAudioClip clip)
        {
            return SceneManager.IsChangingScene || Instance.UnRegisterPlayingInternal(clip);
        }
        public bool UnRegisterPlayingInternal(PrioritizedAudioClip clip)
        {
            // Returns true for any non-null clip, even one that was never tracked.
            if (clip == null)
            {
                return false;
            }

            this.prioritizedClips.Remove(clip);

            // The threshold resets only when the last clip leaves, so removing one of several
            // equal clips keeps the current priority.
            if (this.prioritizedClips.Count == 0)
            {
                this.currentPriority = float.PositiveInfinity;
            }

            return true;
        }

        public static void PlayOnce(AudioSource audioSource)
        {
            Instance.PlayOnceInternal(audioSource);
        }

        /// <summary>
        /// Takes a pooled instance, copies the given source's settings, places it at that source's
        /// position when one is given, and plays it.
        /// </summary>
        private void PlayOnceInternal(AudioSource audioSource)
        {
            PlayOnceAudioSource playOnceAudioSource = PoolManager.Allocate(this.playOncePrefab);

            if (audioSource != null)
            {
                playOnceAudioSource.transform.position = audioSource.transform.position;
            }

            playOnceAudioSource.SetSettings(audioSource);

            playOnceAudioSource.Play();
        }

        /// <summary>
        /// Clamps in double before casting to float. Checking value &gt;= to first makes a
        /// zero-length fade return 1. With no stop pending, from and to are both infinite, so any
        /// finite value returns 0 and Update keeps the volume at 1.
        /// </summary>
        private static float SafeInverseLerp(double from, double to, double value)
        {
            if (value >= to)
            {
                return 1.0f;
            }

            if (value < from)
            {
                return 0.0f;
            }

            return Mathf.InverseLerp((float)from, (float)to, (float)value);
        }
    }
}
