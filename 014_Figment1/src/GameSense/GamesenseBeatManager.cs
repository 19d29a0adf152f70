/*
 * Drives GameSense lighting from game state through one intensity value, baseBeat. Dialogue beat
 * events or controller vibrations raise it, and it then decays every frame while Update sends it
 * to the GSClient, either as a combat event or as a per-world beat event. Initialize runs from
 * Start and again from each Update until the SceneManager exists, and then hooks scene state
 * changes. Listeners for dialogue, vibration and combat are attached each time the target scene
 * starts. beatCooldown, shared by the handlers, keeps dialogue beats from overwriting a recent
 * vibration or the moment after combat ends.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.Audio;

namespace GameSense
{
    public sealed class GamesenseBeatManager : MonoBehaviour
    {
        /// <summary>
        /// Mixer snapshot names, matched case-insensitively in BaseBeat, for which a beat starts at
        /// lowMusicVolume instead of beatVolume.
        /// </summary>
        private static readonly string[] LOW_MUSIC = new[] { "NoMusicMode", "GetFloat", "Inventory_Default", "Inventory_ActionMode", "Silence", "OnlyAddOnMusic", "OnlyAddOnMusic02", "VoiceOnly", "WinWorldMode" };

        public const string EVENT_VIBRATION = "VIBRATION";

        /// <summary>
        /// Decay rates: each Update subtracts elapsed seconds times the speed times 100 from
        /// baseBeat, using combatSpeed while in combat.
        /// </summary>
        public float beatSpeed = 2f, combatSpeed = 5f;

        public int beatVolume = 70, lowMusicVolume = 30;

        public float updateMs = 0.05f;

        /// <summary>
        /// Current intensity sent with each event; once it drops below zero, Update stops sending
        /// until a beat or a vibration sets it again.
        /// </summary>
        public int baseBeat;
        /// <summary>
        /// Seconds during which BaseBeat ignores dialogue beats; set to 3 after a vibration and to
        /// 5 when combat ends.
        /// </summary>
        private float beatCooldown;
        private bool isActive, initialized;

        private SteelSeries.GameSense.GSClient client;

        private float updateAccumulator;

        void Start()
        {
            Initialize();
        }

        private void HandleCombatChanged(CombatChangedEventArgs eventArgs)
        {
            if (!eventArgs.InCombat)
                beatCooldown = 5;
        }

        private bool Initialize()
        {
            // The GSClient is looked up on this same GameObject, so it must be attached alongside
            // this component.
            if (!initialized && SceneManager.HasInstance)
            {
                initialized = true;

                client = GetComponent<SteelSeries.GameSense.GSClient>();

                SceneManager.OnStateChanged += OnSceneStateChange;
            }
            return initialized;
        }

        private void SubscribeListeners()
        {
            if (!(Enum.GetValues(typeof(DialogueEvent)) is DialogueEvent[] events)) return;

            for (int i = 0; i < events.Length; i++)
            {
                var eventType = events[i];
                // eventType is declared inside the loop, so each lambda captures its own value
                // rather than the last one.
                DialogueManager.Instance.AddSubscriber(() => HandleEvent(eventType), eventType);
            }
            InputManager.OnVibration += HandleVibrationEvent;

            CombatManager.CombatChanged += HandleCombatChanged;
        }

        private void OnSceneStateChange(SceneManager.SceneState state)
        {
            if (state == SceneManager.SceneState.TargetSceneStart)
            {
                SubscribeListeners();
            }
        }

        void Update()
        {
            if (!Initialize()) return;
            if (!(isActive = client._isClientActive())) return;

            // Time advances the cooldown and the accumulator only while the cooldown is running or
            // the accumulator is below updateMs.
            if (beatCooldown > 0 || updateAccumulator < updateMs)
            {
                beatCooldown -= Time.deltaTime;
                updateAccumulator += Time.deltaTime;
            }

            if (baseBeat < 0) return;

            float speed = beatSpeed;

            // A queued entry point's world takes precedence over the current one; worlds without a
            // case send nothing, but baseBeat still decays.
            if (CombatManager.InCombat)
            {
                client.SendEvent("COMBAT", baseBeat);
                speed = combatSpeed;
            }
            else
                switch (SceneManager.QueuedEntryPoint.HasValue ? SceneManager.GetWorld(SceneManager.QueuedEntryPoint.Value) : SceneManager.World)
                {
                    case World.None:
                    case World.Thehub:
                        client.SendEvent("W00_BEAT", baseBeat);
                        break;
                    case World.FreedomIsles:
                        client.SendEvent("W01_BEAT", baseBeat);
                        break;
                    case World.ClockworkTown:
                        client.SendEvent("W02_BEAT", baseBeat);
                        break;
                    case World.TheHollow:
                        client.SendEvent("W03_BEAT", baseBeat);
                        break;
                    case World.MountainOfStress:
                        client.SendEvent("W04_BEAT", baseBeat);
                        break;
                }

            // Example: baseBeat 70, beatSpeed 2 and a 0.05 s frame remove 10 per frame, so 70, 60
            // and so on down to 0 are sent, and the next frame leaves -10, which ends sending.
            baseBeat -= (int)(updateAccumulator * speed * 100);

            updateAccumulator = 0f;
        }

        private void HandleVibrationEvent(Vibration vibration, float t)
        {
            if (!vibration.useGameSense || !isActive) return;

            Vibration.VibrationValue v = vibration.GetValue(t);
            float amplitude1 = v.amplitudeLow;
            float amplitude = v.amplitudeLow;

            // The eased amplitude is scaled by 200 and clamped to 0..100, then written straight
            // into baseBeat without checking beatCooldown.
            int value = (int)(MathUtility.MapToRange(Interpolate.ExpoEaseOut(Mathf.Max(amplitude1, amplitude)), 0f, 0.5f, 0f, 1f) * 200);

            value = Mathf.Clamp(value, 0, 100);
            baseBeat = value;

            // 3 seconds cooldown 
            beatCooldown = 3f;
        }

        private void HandleEvent(DialogueEvent e)
        {
            // Events in the first group always trigger a beat and those in the second only during
            // combat; the third group and any unlisted event do nothing.
            switch (e)
            {
                case DialogueEvent.ClockworkMusicEvent:
                case DialogueEvent.HubCutsceneEvent:
                case DialogueEvent.HubBigEvent:
                case DialogueEvent.PathwayEvent:
                case DialogueEvent.FreedomIslesEvent:
                case DialogueEvent.MenuHalfTimeEvent:
                    BaseBeat();
                    break;
                case DialogueEvent.TentacleBeat:
                case DialogueEvent.SpiderlingEvent:
                case DialogueEvent.RatEvent:
                    if (CombatManager.InCombat)
                        BaseBeat();
                    break;
                case DialogueEvent.HubRainDrop:
                case DialogueEvent.PathwayLightning:
                case DialogueEvent.ToothEvent:
                case DialogueEvent.SpiderlingEventHalfTime:
                case DialogueEvent.FearofLossEvent:
                case DialogueEvent.MenuEvent:
                case DialogueEvent.MenuVocalBreak:
                    break;
            }
        }

        private void BaseBeat()
        {
            if (beatCooldown > 0 || !isActive) return;

            baseBeat = beatVolume;

            // If no snapshot state or snapshot is available, the beat keeps beatVolume.
            AudioMixerSnapshotState currentState = DeprecatedAudioManager.Instance.CurrentAudioMixerSnapshotState;
            if (currentState == null || currentState.snapshot == null) return;

            var snapshotName = currentState.snapshot.name;
            for (int i = 0; i < LOW_MUSIC.Length; i++)
            {
                if (string.Equals(snapshotName, LOW_MUSIC[i], StringComparison.OrdinalIgnoreCase))
                {
                    baseBeat = lowMusicVolume;
                    break;
                }
            }
        }
    }
}
