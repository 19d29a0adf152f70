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
    }
}
