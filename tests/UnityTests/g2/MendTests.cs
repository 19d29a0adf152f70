using UnityEngine;
using Xunit;
using ZaldeLix.Assets;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

namespace UnityTests.G2
{
    public class MendTests
    {
        [Fact]
        public async System.Threading.Tasks.Task DownloadManager_RetriesFiveFailuresThenAborts()
        {
            DownloadManager.attempts = 0;
            var actions = new DownloadAssetHandler.ErrorAction[6];
            for (int i = 0; i < actions.Length; i++)
                actions[i] = await DownloadManager.OnDownloadFailed(default);

            Assert.All(actions[..5], a => Assert.Equal(DownloadAssetHandler.ErrorAction.Retry, a));
            Assert.Equal(DownloadAssetHandler.ErrorAction.Abort, actions[5]);
        }

        [Fact]
        public void CoreMigration_MapsOldUpdateModesOntoClocks()
        {
            Assert.Equal(Clock.FixedTime, CoreMigrationUtility.UpdateModeToClock(UpdateMode.Physics));
            Assert.Equal(Clock.UnscaledTime, CoreMigrationUtility.UpdateModeToClock(UpdateMode.UnscaledTime));
            Assert.Equal(Clock.Normal, CoreMigrationUtility.UpdateModeToClock(UpdateMode.SmoothTime));
            Assert.Equal(Clock.Normal, CoreMigrationUtility.UpdateModeToClock(UpdateMode.Normal));
            Assert.True(CoreMigrationUtility.UpdateModeToClock(UpdateMode.Physics).UseFixedUpdate());
        }

        [Fact]
        public void InteractionIcons_PickSpriteByActionTerm_GenericOtherwise()
        {
            var data = ScriptableObject.CreateInstance<InteractionIconData>();
            data.KnockOnDoorSprite = new Sprite();
            data.TalkSprite = new Sprite();
            data.GenericInteractionSprite = new Sprite();

            Assert.Same(data.KnockOnDoorSprite, data.GetInteractionSprite(Figment.LocalizationID.ACTION_KNOCK));
            Assert.Same(data.TalkSprite, data.GetInteractionSprite("ACTION_TALK"));
            Assert.Same(data.GenericInteractionSprite, data.GetInteractionSprite("ACTION_UNKNOWN"));
            Assert.Same(data.GenericInteractionSprite, data.GetInteractionSprite(default(Localization)));
        }

        [Fact]
        public void SceneInformation_UnsetSplashAndMissingEntryPoints_ReadAsNone()
        {
            var unset = new SceneInformation(SceneIdentifier.None, SceneMappingExtensions.ToEntrypoint(null), World.None);
            var splash = new SceneInformation(SceneIdentifier.BrivonoSplash);
            var level = new SceneInformation(SceneIdentifier.W01_L02, SceneEntryPoint.W01_L02_E01, World.FreedomIsles);

            Assert.Null(unset.entryPoint);
            Assert.Null(unset.scene);
            Assert.Null(splash.entryPoint);
            Assert.Equal(SceneEntryPoint.W01_L02_E01, level.entryPoint);
            Assert.False(unset.HasSimilarities(level));
            Assert.True(level.HasSimilarities(new SceneInformation(SceneIdentifier.W01_L02)));
        }

        [Fact]
        public void SaveChunkIds_ForScenes_AreTheSceneChunkKeys()
        {
            // SaveManager keys a scene's chunk by (sbyte)SceneIdentifier; the upgraders' ids must match.
            Assert.Equal(SaveChunkId.W01_L05, (SaveChunkId)(sbyte)(int)SceneIdentifier.W01_L05);
            Assert.Equal(SaveChunkId.Level1, (SaveChunkId)(sbyte)(int)SceneIdentifier.W03_L01);
            Assert.Equal(SaveChunkId.Level2, (SaveChunkId)(sbyte)(int)SceneIdentifier.W03_L02);
            Assert.False(SaveVersion6Utility.FixW03_L02Relays(new SaveChunk(SaveChunkId.Level1, 6)));
        }

        [Fact]
        public void TInterpolator_ReportsDirectionWhileMoving_ThenReached()
        {
            var go = new GameObject("interpolator");
            var interpolator = go.AddComponent<TInterpolator>();
            interpolator.interpolateeBehaviours = new MonoBehaviour[0];
            interpolator.interpolationIn = new ExtendedCurve();
            interpolator.interpolationOut = new ExtendedCurve();
            interpolator.durationIn = interpolator.durationOut = 1f;

            interpolator.SetTarget(1f);
            Assert.Equal(TInterpolatorState.MovingForward, interpolator.State);
            for (int i = 0; i < 60 && interpolator.State == TInterpolatorState.MovingForward; i++)
                PlayerLoopRunner.RunFrame(0.05f);
            Assert.Equal(TInterpolatorState.ForwardReached, interpolator.State);

            interpolator.SetTarget(0f);
            Assert.Equal(TInterpolatorState.MovingBackwards, interpolator.State);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void Bauble_SavedWhileWaitingForThePlayer_LoadsWhereItWaits()
        {
            var go = new GameObject("bauble");
            go.AddComponent<Animator>();
            var bauble = go.AddComponent<Bauble>();
            bauble.spawnDelay = -1f;
            go.transform.position = new Vector3(3f, 4f, 0f);
            bauble.Allocate();
            PlayerLoopRunner.RunFrame();

            var writer = new MemoryStreamStateWriter();
            bauble.GetState(writer);
            bauble.SetState(new MemoryStreamStateReader(writer.ToArray()));

            Assert.Equal(new Vector3(3f, 4f, 0f), go.transform.position);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void MenuComponent_RepeatedDisable_ThenEnable_RestoresTheEarlierState()
        {
            var button = new GameObject("button").AddComponent<MenuComponent>();
            button.SetInteractive(false);
            button.SetInteractive(false);
            button.SetInteractive(true);
            Assert.True(button.IsInteractable);

            // A button turned off on its own stays off after a disable and enable around it.
            button.IsInteractable = false;
            button.SetInteractive(false);
            button.SetInteractive(true);
            Assert.False(button.IsInteractable);
            Object.DestroyImmediate(button.gameObject);
        }

        [Fact]
        public void CanvasGroupFader_FadeInWhenAlreadyShown_RunsCallback()
        {
            var go = new GameObject("fader");
            go.SetActive(false);
            var fader = go.AddComponent<CanvasGroupFader>();
            fader.canvasGroup = go.AddComponent<CanvasGroup>();
            go.SetActive(true);
            int calls = 0;

            fader.FadeIn(() => calls++);

            Assert.Equal(1, calls);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void ColliderTriggerRelay_OnExitTurnedOnWithNothingInside_PingsTargets()
        {
            var target = new GameObject("target").AddComponent<RecordingPingable>();
            var relay = new GameObject("relay").AddComponent<ColliderTriggerPingableRelay>();
            relay.triggerState = ColliderTriggerPingableRelay.TriggerState.OnExit;
            relay.transmit = false;
            relay.targets.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(target, PingParameterType.None), null, true));

            relay.AppearPinged(relay, new PingParameter(true));

            Assert.Equal(1, target.pings);
            Object.DestroyImmediate(relay.gameObject);
            Object.DestroyImmediate(target.gameObject);
        }

        private sealed class RecordingPingable : PingableStateBehaviour
        {
            public int pings;
            public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) => pings++;
            public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) { }
            public override void GetState(IWriter writer) { }
            public override void SetState(IReader reader) { }
        }

        [Fact]
        public void TriggerCollection_InvokeWithSenderOnly_PingsAsActivation()
        {
            var target = new GameObject("target").AddComponent<RecordingPingable>();
            var triggers = new BehaviourTriggerCollection();
            triggers.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(target, PingParameterType.None), null, true));

            triggers.Invoke(target);
            triggers.Invoke(target, false);

            Assert.Equal(1, target.pings);
            Object.DestroyImmediate(target.gameObject);
        }

        [Fact]
        public void HitIndicator_FadedOut_ReturnsToThePool()
        {
            using var home = new TempHome();
            T8.Player.Scene();
            var prefab = new GameObject("hit-indicator");
            prefab.SetActive(false);
            prefab.AddComponent<HitIndicator>().fadeOutDuration = 0.1f;

            HitIndicator indicator = PoolManager.Allocate(prefab.GetComponent<HitIndicator>());
            indicator.Play();
            for (int i = 0; i < 5; i++) PlayerLoopRunner.RunFrame(0.05f);

            Assert.False(indicator.gameObject.activeSelf);
            Assert.Same(indicator, PoolManager.Allocate(prefab.GetComponent<HitIndicator>()));
        }

        [Fact]
        public void GridMover_RefreshGridPosition_KeepsTheStartingCell()
        {
            PlayerLoopRunner.Reset();
            var go = new GameObject("grid-mover");
            go.SetActive(false);
            go.transform.position = new Vector3(5f, 0f, 7f);
            go.AddComponent<BoxCollider>();
            var mover = go.AddComponent<GridMoverPingable>();
            mover.x = 2;
            mover.y = 3;
            go.SetActive(true);

            mover.RefreshGridPosition();
            Assert.Equal((2, 3), (mover.x, mover.y));
            go.transform.position += new Vector3(1f, 0f, 0f);
            mover.RefreshGridPosition();
            Assert.Equal((3, 3), (mover.x, mover.y));
            Object.DestroyImmediate(go);
        }
    }
}
