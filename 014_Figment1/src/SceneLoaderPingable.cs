/*
 * Loads a configured scene behind a screen fade when appear-pinged, optionally saving, flushing to
 * disk or clearing state first. It can also preload the scene's assets on Start or on request.
 * When a disk write is involved, the fade waits for SaveManager.OnDiskWrite to report completion
 * or stop, then unsubscribes. wasLoaded is the persisted state, replayed to onLoad by Propagate.
 */
using System.Collections.Generic;
using ZaldeLix.Assets;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.Events;

public sealed class SceneLoaderPingable : PingableStateBehaviour
{
        /// <summary>
        /// SaveAndWrite saves and then flushes; FlushToDisk flushes only; ClearSave wipes save
        /// memory and scene state; None fades straight to the load.
        /// </summary>
        public enum SaveMode
        {
                None,
                SaveAndWrite,
                FlushToDisk,
                ClearSave,
        }

        [Header("Scene to load")]
        public SplashScreenSceneLoad sceneLoad = SplashScreenSceneLoad.GetDefault();

        public SaveMode saveMode;

        public BehaviourTriggerCollection onLoad;

        [Header("Fading")]
        public ScreenFader.Settings fadeSettings;

        public bool preloadOnStart;

        private bool wasLoaded;

        protected override void Start()
        {
                base.Start();
                ActivatableManager.RegisterSender(this);
                if (preloadOnStart)
                {
                        PreloadSceneData();
                }
        }

        private void Update()
        {
                // Forwards every frame to sceneLoad so it can advance its own work.
                sceneLoad.Update();
        }

        public void PreloadSceneData()
        {
                SceneMapping mapping = null;

                // The mapping comes from the scene or the entry point, depending on mode; any
                // other mode leaves it null, and nothing is preloaded.
                switch (sceneLoad.mode)
                {
                        case SplashScreenSceneLoad.SplashScreenSceneLoadMode.Scene:
                                mapping = SceneManager.GetSceneMapping(sceneLoad.scene);
                                break;
                        case SplashScreenSceneLoad.SplashScreenSceneLoadMode.EntryPoint:
                                mapping = SceneManager.GetSceneMapping(sceneLoad.entryPoint);
                                break;
                }

                if (mapping != null)
                {
                        // Starts the asset load without waiting for it here.
                        mapping.LoadAssetsAsync();
                }
        }

        /// <summary>
        /// Initiates fade load which takes care of the scene
        /// </summary>
        public void LoadScene()
        {
                // In the two write modes, the fade is deferred until the disk write finishes.
                // onLoad below is still invoked right away, before any scene has loaded.
                switch (saveMode)
                {
                        case SaveMode.SaveAndWrite:
                                SaveAndFlush();
                                break;
                        case SaveMode.FlushToDisk:
                                FlushToDisk();
                                break;
                        case SaveMode.ClearSave:
                                SaveManager.Instance.ClearMemory();
                                SceneManager.Instance.ClearState();
                                FadeLoad();
                                break;
                        default:
                                FadeLoad();
                                break;
                }

                // Set before onLoad runs, so receivers and GetState see the loaded state at once.
                wasLoaded = true;
                onLoad.Invoke(this, true);
        }

        private void SaveAndFlush()
        {
                // FlushToDisk is passed as Save's callback, so the flush and fade follow the save.
                SaveManager.Instance.Save(true, FlushToDisk);
        }

        private void FlushToDisk()
        {
                // Subscribed before the flush is forced, so an event raised during the call still
                // reaches HandleDiskWrite. If ForceFlushToDisk returns false, the fade goes ahead
                // at once without waiting.
                SaveManager.OnDiskWrite += HandleDiskWrite;
                if (!SaveManager.Instance.ForceFlushToDisk())
                {
                        FadeFromDiskWrite();
                }
        }

        private void FadeLoad()
        {
                // sceneLoad.Load runs as the fade-out completion callback.
                ScreenFadeManager.ScreenFader.FadeOut(fadeSettings, sceneLoad.Load);
        }

        private void HandleDiskWrite(SaveManager.WriteState state)
        {
                // Completed and stopped writes both continue to the load; other write states are
                // ignored.
                if (state == SaveManager.WriteState.WriteComplete || state == SaveManager.WriteState.WriteStopped)
                {
                        FadeFromDiskWrite();
                }
        }

        private void FadeFromDiskWrite()
        {
                // Unsubscribing first keeps later disk writes from starting another fade load.
                SaveManager.OnDiskWrite -= HandleDiskWrite;
                FadeLoad();
        }

        public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay,
                int index)
        {
                if (parameter.parameterType == PingParameterType.None)
                {
                        base.Ping(sender, parameter, animationDelay, index);
                }
                else
                {
                        LogWrongTypeError(parameter);
                }
        }

        public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
        {
                if (parameter.parameterType == PingParameterType.None)
                {
                        LoadScene();
                }
                else
                {
                        LogWrongTypeError(parameter);
                }
        }

        public override IEnumerable<IActivationNode> Receivers => onLoad.Receivers;

        /// <summary>
        /// Derived from onLoad, queried with IdentifiableStateTypes.SINGLE_BIT.
        /// </summary>
        public override IIdentifiableStateType StateBehaviourType => 
                onLoad.GetStateType(IdentifiableStateTypes.SINGLE_BIT);

        public override void SetState(IReader reader)
        {
                // One boolean, read in the same format GetState writes it.
                wasLoaded = reader.ReadBoolean();
        }

        public override void GetState(IWriter writer)
        {
                writer.Write(wasLoaded);
        }

        public override void Propagate()
        {
                onLoad.Propagate(this, wasLoaded);
        }
}
