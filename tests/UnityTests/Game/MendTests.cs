/*
 * Xunit facts that build small Unity object graphs or plain values, configure them through fields,
 * constructors or reflection, and drive them with direct calls and simulated frames from
 * PlayerLoopRunner.RunFrame before asserting on positions, states, counts or returned instances.
 * Several managers are static and outlive a single test, so tests reset what they lean on:
 * DownloadManager.attempts is zeroed, PlayerLoopRunner.Reset clears the frame loop, and TempHome
 * is disposed when its using scope ends. Components are often added while their GameObject is
 * inactive and the object is activated afterwards, because Unity defers Awake and OnEnable until
 * activation, and those then see the configured fields. The private recorders RecordingPingable
 * and RecordingAutoMoveHandler count the calls they receive, and FakeTouchControl lets a test
 * raise the control-created event by hand.
 */
using UnityEngine;
using Xunit;
using ZaldeLix.Assets;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

namespace UnityTests.Game
{
    /// <summary>
    /// Many facts share static managers and the frame loop, so a fact that depends on frame timing,
    /// pools or scene state sets that state up or resets it itself.
    /// </summary>
    public class MendTests
    {
        [Fact]
        public async System.Threading.Tasks.Task DownloadManager_RetriesFiveFailuresThenAborts()
        {
            // The attempt counter is static and carries over from earlier calls, so it is zeroed
            // first; otherwise the retry budget could already be partly spent.
            DownloadManager.attempts = 0;
            // Six slots hold the five expected retries plus one call past the limit.
            var actions = new DownloadAssetHandler.ErrorAction[6];
            for (int i = 0; i < actions.Length; i++)
                actions[i] = await DownloadManager.OnDownloadFailed(default);

            // The range actions[..5] covers indices 0 to 4, the five calls that must still ask for
            // a retry.
            Assert.All(actions[..5], a => Assert.Equal(DownloadAssetHandler.ErrorAction.Retry, a));
            // The sixth call, index 5, is the first one past the budget and must abort.
            Assert.Equal(DownloadAssetHandler.ErrorAction.Abort, actions[5]);
        }

        [Fact]
        public void CoreMigration_MapsOldUpdateModesOntoClocks()
        {
            // Physics is the one old mode that maps to the fixed-time clock.
            Assert.Equal(Clock.FixedTime, CoreMigrationUtility.UpdateModeToClock(UpdateMode.Physics));
            Assert.Equal(Clock.UnscaledTime, CoreMigrationUtility.UpdateModeToClock(UpdateMode.UnscaledTime));
            // SmoothTime has no clock of its own and folds into Normal, the same as Normal itself.
            Assert.Equal(Clock.Normal, CoreMigrationUtility.UpdateModeToClock(UpdateMode.SmoothTime));
            Assert.Equal(Clock.Normal, CoreMigrationUtility.UpdateModeToClock(UpdateMode.Normal));
            // Checks that the clock Physics maps to also reports fixed-update use.
            Assert.True(CoreMigrationUtility.UpdateModeToClock(UpdateMode.Physics).UseFixedUpdate());
        }

        [Fact]
        public void InteractionIcons_PickSpriteByActionTerm_GenericOtherwise()
        {
            // ScriptableObjects are made through CreateInstance rather than a constructor.
            var data = ScriptableObject.CreateInstance<InteractionIconData>();
            // Three distinct Sprite instances let Assert.Same tell which slot came back.
            data.KnockOnDoorSprite = new Sprite();
            data.TalkSprite = new Sprite();
            data.GenericInteractionSprite = new Sprite();

            // The knock sprite is looked up through a LocalizationID constant, while the next line
            // passes the raw term string.
            Assert.Same(data.KnockOnDoorSprite, data.GetInteractionSprite(Figment.LocalizationID.ACTION_KNOCK));
            Assert.Same(data.TalkSprite, data.GetInteractionSprite("ACTION_TALK"));
            // An unrecognised term falls back to the generic sprite.
            Assert.Same(data.GenericInteractionSprite, data.GetInteractionSprite("ACTION_UNKNOWN"));
            // An unset Localization value also falls back to the generic sprite.
            Assert.Same(data.GenericInteractionSprite, data.GetInteractionSprite(default(Localization)));
        }

        [Fact]
        public void SceneInformation_UnsetSplashAndMissingEntryPoints_ReadAsNone()
        {
            // Builds an entirely unset scene record: no scene, an entry point converted from null,
            // and no world.
            var unset = new SceneInformation(SceneIdentifier.None, SceneMappingExtensions.ToEntrypoint(null), World.None);
            // The splash uses the one-argument constructor, which leaves the entry point unset.
            var splash = new SceneInformation(SceneIdentifier.BrivonoSplash);
            var level = new SceneInformation(SceneIdentifier.W01_L02, SceneEntryPoint.W01_L02_E01, World.FreedomIsles);

            // A None scene and a null entry point both read back as null, not as a None enum
            // value.
            Assert.Null(unset.entryPoint);
            Assert.Null(unset.scene);
            Assert.Null(splash.entryPoint);
            Assert.Equal(SceneEntryPoint.W01_L02_E01, level.entryPoint);
            // An unset record shares nothing with a real level.
            Assert.False(unset.HasSimilarities(level));
            // A record naming only the same scene counts as similar, even though it lacks the
            // entry point and world.
            Assert.True(level.HasSimilarities(new SceneInformation(SceneIdentifier.W01_L02)));
        }

        [Fact]
        public void SaveChunkIds_ForScenes_AreTheSceneChunkKeys()
        {
            // SaveManager keys a scene's chunk by (sbyte)SceneIdentifier; the upgraders' ids must match.
            Assert.Equal(SaveChunkId.W01_L05, (SaveChunkId)(sbyte)(int)SceneIdentifier.W01_L05);
            // The cast goes enum to int and then narrows to sbyte, the same key type the existing
            // comment describes. For W03 the chunk ids are the generic Level1 and Level2, so the
            // cast of W03_L01 must land on Level1.
            Assert.Equal(SaveChunkId.Level1, (SaveChunkId)(sbyte)(int)SceneIdentifier.W03_L01);
            Assert.Equal(SaveChunkId.Level2, (SaveChunkId)(sbyte)(int)SceneIdentifier.W03_L02);
            // A chunk constructed with only the Level1 id and version 6 makes FixW03_L02Relays
            // return false.
            Assert.False(SaveVersion6Utility.FixW03_L02Relays(new SaveChunk(SaveChunkId.Level1, 6)));
        }

        [Fact]
        public void TInterpolator_ReportsDirectionWhileMoving_ThenReached()
        {
            var go = new GameObject("interpolator");
            // The component is added to an active object, so Awake runs here before the fields
            // below are set.
            var interpolator = go.AddComponent<TInterpolator>();
            // An empty interpolatee array means no driven behaviours have to be built for the
            // interpolator to advance.
            interpolator.interpolateeBehaviours = new MonoBehaviour[0];
            interpolator.interpolationIn = new ExtendedCurve();
            interpolator.interpolationOut = new ExtendedCurve();
            // Both directions take 1 s, so with 0.05 s frames the forward move needs about 20
            // frames.
            interpolator.durationIn = interpolator.durationOut = 1f;

            // The state changes on SetTarget itself, before any frame has run.
            interpolator.SetTarget(1f);
            Assert.Equal(TInterpolatorState.MovingForward, interpolator.State);
            // The loop is bounded at 60 frames, or 3 s, and stops as soon as the state leaves
            // MovingForward, so a stuck interpolator fails the assert rather than looping forever.
            for (int i = 0; i < 60 && interpolator.State == TInterpolatorState.MovingForward; i++)
                PlayerLoopRunner.RunFrame(0.05f);
            Assert.Equal(TInterpolatorState.ForwardReached, interpolator.State);

            // Setting a lower target switches straight to MovingBackwards, again without a frame.
            interpolator.SetTarget(0f);
            Assert.Equal(TInterpolatorState.MovingBackwards, interpolator.State);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void Bauble_SavedWhileWaitingForThePlayer_LoadsWhereItWaits()
        {
            var go = new GameObject("bauble");
            // The Animator is added before the Bauble, so it already exists when the Bauble's
            // Awake runs.
            go.AddComponent<Animator>();
            var bauble = go.AddComponent<Bauble>();
            // A negative spawn delay is set as it stands; the saved state is taken after one frame
            // in this configuration.
            bauble.spawnDelay = -1f;
            go.transform.position = new Vector3(3f, 4f, 0f);
            // Allocate and then one frame bring the bauble into its waiting state before it is
            // saved.
            bauble.Allocate();
            PlayerLoopRunner.RunFrame();

            // Saves into a memory stream and immediately loads the same bytes back into the same
            // bauble.
            var writer = new MemoryStreamStateWriter();
            bauble.GetState(writer);
            bauble.SetState(new MemoryStreamStateReader(writer.ToArray()));

            // After the load the object is still at the saved (3, 4, 0); the load did not move it.
            Assert.Equal(new Vector3(3f, 4f, 0f), go.transform.position);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void MenuComponent_RepeatedDisable_ThenEnable_RestoresTheEarlierState()
        {
            var button = new GameObject("button").AddComponent<MenuComponent>();
            // Two disables followed by a single enable leave the button interactable, so disables
            // are not counted and do not need a matching number of enables.
            button.SetInteractive(false);
            button.SetInteractive(false);
            button.SetInteractive(true);
            Assert.True(button.IsInteractable);

            // A button turned off on its own stays off after a disable and enable around it.
            button.IsInteractable = false;
            button.SetInteractive(false);
            button.SetInteractive(true);
            // The enable restores the value held before the disable, which here is false.
            Assert.False(button.IsInteractable);
            Object.DestroyImmediate(button.gameObject);
        }

        [Fact]
        public void CanvasGroupFader_FadeInWhenAlreadyShown_RunsCallback()
        {
            var go = new GameObject("fader");
            // The object is inactive while the CanvasGroup is assigned, so the fader's Awake sees
            // the group once the object is activated.
            go.SetActive(false);
            var fader = go.AddComponent<CanvasGroupFader>();
            // A new CanvasGroup starts with alpha 1, so the group is already fully shown.
            fader.canvasGroup = go.AddComponent<CanvasGroup>();
            go.SetActive(true);
            int calls = 0;

            // No frame is run after FadeIn, so the callback must fire synchronously for the count
            // to be 1.
            fader.FadeIn(() => calls++);

            Assert.Equal(1, calls);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void ColliderTriggerRelay_OnExitTurnedOnWithNothingInside_PingsTargets()
        {
            var target = new GameObject("target").AddComponent<RecordingPingable>();
            var relay = new GameObject("relay").AddComponent<ColliderTriggerPingableRelay>();
            // OnExit mode with transmit off; the relay is turned on while no collider is inside
            // it.
            relay.triggerState = ColliderTriggerPingableRelay.TriggerState.OnExit;
            relay.transmit = false;
            // One ping trigger with zero delay aimed at the recorder; the trigger's remaining
            // settings are fixed by its constructor arguments.
            relay.targets.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(target, PingParameterType.None), null, true));

            // A true parameter turns the relay on; with nothing inside, the exit case fires at
            // once, with no frame needed.
            relay.AppearPinged(relay, new PingParameter(true));

            Assert.Equal(1, target.pings);
            Object.DestroyImmediate(relay.gameObject);
            Object.DestroyImmediate(target.gameObject);
        }

        /// <summary>
        /// Test pingable that counts Ping calls and ignores their arguments; AppearPinged and the
        /// state methods do nothing, so it keeps no saved state.
        /// </summary>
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
            // The collection holds a single zero-delay ping trigger aimed at the recorder.
            triggers.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(target, PingParameterType.None), null, true));

            // The sender-only overload reaches the ping trigger as an activation.
            triggers.Invoke(target);
            // The overload given false does not reach this trigger, so the total stays at 1.
            triggers.Invoke(target, false);

            Assert.Equal(1, target.pings);
            Object.DestroyImmediate(target.gameObject);
        }

        [Fact]
        public void HitIndicator_FadedOut_ReturnsToThePool()
        {
            // TempHome is disposed when the test method returns, since it is declared with using.
            using var home = new TempHome();
            Player.Scene();
            var prefab = new GameObject("hit-indicator");
            // The prefab stays inactive so it serves as a template for the pool rather than as a
            // live indicator.
            prefab.SetActive(false);
            // A 0.1 s fade-out; the five 0.05 s frames below cover 0.25 s, more than twice that.
            prefab.AddComponent<HitIndicator>().fadeOutDuration = 0.1f;

            HitIndicator indicator = PoolManager.Allocate(prefab.GetComponent<HitIndicator>());
            indicator.Play();
            for (int i = 0; i < 5; i++) PlayerLoopRunner.RunFrame(0.05f);

            // The faded indicator has deactivated itself.
            Assert.False(indicator.gameObject.activeSelf);
            // Allocating from the same prefab hands back the very instance that faded, which shows
            // it was returned to the pool.
            Assert.Same(indicator, PoolManager.Allocate(prefab.GetComponent<HitIndicator>()));
        }

        [Fact]
        public void DodgeTrail_Stopped_ReturnsToThePoolAfterItsFade()
        {
            using var home = new TempHome();
            Player.Scene();
            var prefab = new GameObject("dodge-trail");
            prefab.SetActive(false);
            var trail = prefab.AddComponent<DodgeTrail>();
            // The trail component is added to the inactive prefab, so it is never awoken as a live
            // object here.
            trail.trail = prefab.AddComponent<XftWeapon.XWeaponTrail>();
            var creator = new GameObject("Player").AddComponent<DodgeTrailCreator>();
            creator.dodgeTrailPrefab = trail;
            // The creator's list starts empty, so the first StartTrail puts its trail at index 0.
            creator.trailList = new System.Collections.Generic.List<DodgeTrail>();

            creator.StartTrail();
            DodgeTrail first = creator.trailList[0];
            // Unparenting stops the trail; five 0.1 s frames then give its fade 0.5 s to finish.
            creator.Unparent();
            for (int i = 0; i < 5; i++) PlayerLoopRunner.RunFrame(0.1f);

            Assert.False(first.gameObject.activeSelf);
            // A second StartTrail reuses the faded instance from the pool instead of making a new
            // one.
            creator.StartTrail();
            Assert.Same(first, creator.trailList[0]);
        }

        [Fact]
        public void BlobShadow_OwnerDestroyed_ReturnsToThePool()
        {
            using var home = new TempHome();
            Player.Scene();
            var prefab = new GameObject("blob-shadow");
            prefab.SetActive(false);
            // The prefab gets a child object carrying a Projector.
            new GameObject("projector").AddComponent<Projector>().transform.SetParent(prefab.transform);
            var shadowPrefab = prefab.AddComponent<BlobShadow>();
            var owner = new GameObject("owner");
            owner.AddComponent<BlobShadowCreator>().blobShadowPrefab = shadowPrefab;
            // One frame lets the creator on the owner take its shadow from the pool.
            PlayerLoopRunner.RunFrame();
            BlobShadow shadow = owner.GetComponent<BlobShadowCreator>().CurrentBlobShadow;

            // Object.Destroy is deferred until the end of the frame, so a frame has to run before
            // the owner is actually gone.
            Object.Destroy(owner);
            PlayerLoopRunner.RunFrame();

            Assert.False(shadow.gameObject.activeSelf);
            // The shadow the destroyed owner held is the one the pool hands out next.
            Assert.Same(shadow, PoolManager.Allocate(shadowPrefab));
        }

        [Fact]
        public void TransformInterpolatee_WithAnotherTransformToModify_MovesThatTransform()
        {
            // Clears frames and handlers queued by earlier tests before anything is set up.
            PlayerLoopRunner.Reset();
            var moved = new GameObject("moved").AddComponent<ControlledTransform>();
            var target = new GameObject("target");
            target.transform.position = new Vector3(0f, 5f, 0f);
            var go = new GameObject("interpolatee");
            // Inactive while the two transforms are assigned, so its activation sees them.
            go.SetActive(false);
            var interpolatee = go.AddComponent<TransformInterpolatee>();
            // The transform to move belongs to a separate object, not to the interpolatee's own
            // GameObject.
            interpolatee.transformToModify = moved;
            interpolatee.targetTransform = target.transform;
            go.SetActive(true);

            // Setting T to its end value moves the assigned transform onto the target at (0, 5, 0)
            // with no frame run.
            interpolatee.T = 1f;

            Assert.Equal(new Vector3(0f, 5f, 0f), moved.transform.position);
            // The interpolatee's own object stays at the origin; only the assigned transform
            // moved.
            Assert.Equal(Vector3.zero, go.transform.position);
        }

        [Fact]
        public void ShaderImageEffect_FloatSetThenEffectToggled_KeepsTheValue()
        {
            PlayerLoopRunner.Reset();
            var go = new GameObject("camera");
            // Inactive while the Camera, the effect and its material are set up, then activated.
            go.SetActive(false);
            go.AddComponent<Camera>();
            var effect = go.AddComponent<ShaderImageEffect>();
            effect.material = new Material(Shader.Find("effect"));
            // The material starts at 0 so the value set later can be told apart from the starting
            // one.
            effect.material.SetFloat("_Amount", 0f);
            go.SetActive(true);
            // The test addresses the property by its integer id, both when setting and when
            // reading it.
            int amount = Shader.PropertyToID("_Amount");

            effect.SetFloat(amount, 0.5f);
            // Disabling and re-enabling the effect must not put the material back to its starting
            // 0.
            effect.enabled = false;
            effect.enabled = true;

            Assert.Equal(0.5f, effect.GetFloat(amount));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void GridMover_RefreshGridPosition_KeepsTheStartingCell()
        {
            PlayerLoopRunner.Reset();
            var go = new GameObject("grid-mover");
            go.SetActive(false);
            // Placed at (5, 0, 7) with the starting cell set to (2, 3) before activation.
            go.transform.position = new Vector3(5f, 0f, 7f);
            go.AddComponent<BoxCollider>();
            var mover = go.AddComponent<GridMoverPingable>();
            mover.x = 2;
            mover.y = 3;
            go.SetActive(true);

            // A refresh without movement keeps the configured cell rather than recomputing it from
            // the world position.
            mover.RefreshGridPosition();
            Assert.Equal((2, 3), (mover.x, mover.y));
            // In this setup a step of one world unit along x moves the mover one cell, from x 2 to
            // 3, while y stays at 3.
            go.transform.position += new Vector3(1f, 0f, 0f);
            mover.RefreshGridPosition();
            Assert.Equal((3, 3), (mover.x, mover.y));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void ParallaxController_RotatingTypeListedAfterAnother_RefillsItsOwnAllowance()
        {
            PlayerLoopRunner.Reset();
            var go = new GameObject("parallax");
            go.SetActive(false);
            var controller = go.AddComponent<ParallaxObjectController>();
            // The rotating type is listed second, after a type that does not rotate.
            controller.parallaxObjectTypes = new[]
            {
                new ParallaxObjectTypeVar(),
                new ParallaxObjectTypeVar { usePoolRotation = true, poolRotationTime = 0.1f, poolRotationAmount = 3 },
            };
            // Five 0.05 s frames cover 0.25 s, which spans at least two of the second type's 0.1 s
            // rotation periods.
            go.SetActive(true);

            for (int i = 0; i < 5; i++) PlayerLoopRunner.RunFrame(0.05f);

            // The type without rotation never gains an allowance.
            Assert.Equal(0, controller.parallaxObjectTypes[0].poolRotationCurrentAmount);
            // The rotating type ends up at its own configured amount of 3.
            Assert.Equal(3, controller.parallaxObjectTypes[1].poolRotationCurrentAmount);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void PlayerManager_WithoutAPlayer_TakesStateHandlers()
        {
            Player.Scene();
            // Only the manager is ensured; no player GameObject is made.
            PlayerManager.EnsureExistence();
            int calls = 0;

            // Subscribing must succeed without a player, and the handler must run when the state
            // is added.
            Assert.True(PlayerManager.SubscribeStateHandler((to, from) => calls++, PlayerState.Waiting));
            PlayerManager.AddState(PlayerState.Waiting);

            Assert.Equal(1, calls);
        }

        [Fact]
        public void PlayerSlide_CallbackStartingAnotherSlide_RunsTheSecondCallback()
        {
            var player = Player.Create();
            var slide = player.AddComponent<PlayerSlide>();
            int done = 0;

            // The first slide's callback starts a second slide; only the second has a callback
            // that counts.
            slide.Slide(t => new Vector3(0f, 0f, t), 10f, () => slide.Slide(t => new Vector3(t, 0f, 1f), 10f, () => done++));
            // Twenty 0.05 s frames give both slides a full second to run.
            for (int i = 0; i < 20; i++) PlayerLoopRunner.RunFrame(0.05f);

            // The second slide's callback ran exactly once.
            Assert.Equal(1, done);
        }

        [Fact]
        public void PositionCopy_OnlyYWithoutParent_KeepsItsStartSpot()
        {
            PlayerLoopRunner.Reset();
            var target = new GameObject("target");
            target.transform.position = new Vector3(1f, 3f, 1f);
            var copy = new GameObject("copy").AddComponent<PositionCopy>();
            copy.transform.position = new Vector3(5f, 0f, 7f);
            // The copy has no parent and starts at (5, 0, 7), while the target sits at (1, 3, 1).
            copy.positionToCopy = target.transform;
            copy.onlyY = true;

            for (int i = 0; i < 3; i++) PlayerLoopRunner.RunFrame(0.05f);

            // Only y is copied: x 5 and z 7 stay from the start spot and y takes the target's 3.
            Assert.Equal(new Vector3(5f, 3f, 7f), copy.transform.position);
        }

        [Fact]
        public void ScreenFader_FadeInWithOwnSettings_FadesFromBlackForItsDuration()
        {
            PlayerLoopRunner.Reset();
            // The managers are placed and activated first; index 2 of the returned array is the
            // one carrying the ScreenFader.
            GameObject[] managers = UnityPlayer.PlaceManagers();
            UnityPlayer.Activate(managers);
            ScreenFader fader = managers[2].GetComponent<ScreenFader>();
            bool done = false;

            // A fade in from a visible screen starts at black and runs for its own 0.5 s.
            fader.FadeIn(new ScreenFader.Settings { fadeInDuration = 0.5f }, () => done = true);
            // Five 0.05 s frames are 0.25 s, half of the 0.5 s fade, so T is still above 0.5 and
            // the callback has not run.
            for (int i = 0; i < 5; i++) PlayerLoopRunner.RunFrame(0.05f);
            Assert.True(fader.T > 0.5f && !done);
            // Fifteen more frames bring the total to 1 s, well past the 0.5 s duration, so the
            // callback must have run.
            for (int i = 0; i < 15; i++) PlayerLoopRunner.RunFrame(0.05f);
            Assert.True(done);
            // Resets the loop so the fade's frame work does not reach later tests.
            PlayerLoopRunner.Reset();
        }

        [Fact]
        public void ScreenFadePingable_TruePing_ReportsFadeOutComplete()
        {
            PlayerLoopRunner.Reset();
            GameObject[] managers = UnityPlayer.PlaceManagers();
            UnityPlayer.Activate(managers);
            var fadedOut = new GameObject("faded-out").AddComponent<RecordingPingable>();
            var fadedIn = new GameObject("faded-in").AddComponent<RecordingPingable>();
            var pingable = new GameObject("fade").AddComponent<ScreenFadePingable>();
            // Fresh collections for each outcome, each holding one trigger aimed at its own
            // recorder.
            pingable.onFadeOutComplete = new BehaviourTriggerCollection();
            pingable.onFadeInComplete = new BehaviourTriggerCollection();
            pingable.onFadeOutComplete.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(fadedOut, PingParameterType.None), null, true));
            pingable.onFadeInComplete.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(fadedIn, PingParameterType.None), null, true));

            // A true ping fades to black; its completion goes to the fade-out receivers only.
            pingable.AppearPinged(pingable, new PingParameter(true));
            // Runs frames while a fade is in progress, capped at 80 frames, or 4 s, so the test
            // cannot hang.
            for (int i = 0; i < 80 && ScreenFadeManager.IsFading; i++) PlayerLoopRunner.RunFrame(0.05f);

            // Fade-out receivers pinged once and fade-in receivers not at all.
            Assert.Equal((1, 0), (fadedOut.pings, fadedIn.pings));
            PlayerLoopRunner.Reset();
        }

        [Fact]
        public void SceneManager_LoadWhileASaveIsPending_StillTransitions()
        {
            using var home = new TempHome();
            PlayerLoopRunner.Reset();
            UnityPlayer.Activate(UnityPlayer.PlaceManagers());
            // Unity's own scene manager is named in full here to keep it apart from the game's
            // SceneManager used below.
            UnityEngine.SceneManagement.SceneManager.LoadScene("W01_L01");
            PlayerLoopRunner.RunFrame();
            // A GameObject tagged Player with an animator pair and PlayerHealth is set up before
            // the two loads.
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<ControlledAnimator>().animator = player.AddComponent<Animator>();
            player.AddComponent<PlayerHealth>();
            PlayerManager.EnsureExistence();

            // The first load's save is still pending when the second load comes.
            SceneManager.LoadScene(SceneIdentifier.W01_L02, SceneManager.LoadMode.DirectTransition);
            // The second call arrives in the same frame as the first, with no frame run between
            // them.
            SceneManager.LoadScene(SceneIdentifier.W01_L02, SceneManager.LoadMode.DirectTransition);

            // The manager has still entered the target scene's start transition rather than
            // stopping on the pending save.
            Assert.Equal(SceneManager.SceneState.TargetSceneStartTransition, SceneManager.State);
            PlayerLoopRunner.Reset();
        }

        [Fact]
        public void TInterpolator_ReachingAMidwayTarget_StaysOnIt()
        {
            var go = new GameObject("interpolator");
            var interpolator = go.AddComponent<TInterpolator>();
            interpolator.interpolateeBehaviours = new MonoBehaviour[0];
            interpolator.interpolationIn = new ExtendedCurve();
            interpolator.interpolationOut = new ExtendedCurve();
            interpolator.durationIn = interpolator.durationOut = 1f;

            // A target halfway along the range; the loop below waits at most 3 s for it to be
            // reached.
            interpolator.SetTarget(0.5f);
            for (int i = 0; i < 60 && interpolator.State == TInterpolatorState.MovingForward; i++)
                PlayerLoopRunner.RunFrame(0.05f);

            // T settles exactly on 0.5 and the state reads ForwardReached, so the interpolator
            // stopped on the target and did not carry on towards 1.
            Assert.Equal((0.5f, TInterpolatorState.ForwardReached), (interpolator.T, interpolator.State));
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void SrtParser_FileEndingRightAfterATimeRange_ReadsAsMalformed()
        {
            // Input ending straight after the time-range line, with no text line after it, yields
            // null rather than an entry.
            Assert.Null(Srt.Parser.ReadGroup("Cut", "1\n00:00:01,000 --> 00:00:02,000\n"));
        }

        [Fact]
        public void StepMover_PingedWithoutParameter_MovesOnFromTheStartState()
        {
            var states = new GameObject("states").transform;
            // Three state transforms along x at 0, 1 and 2.
            for (int i = 0; i < 3; i++)
            {
                var state = new GameObject("state" + i).transform;
                state.SetParent(states);
                state.position = new Vector3(i, 0f, 0f);
            }
            var go = new GameObject("mover");
            go.SetActive(false);
            var mover = go.AddComponent<StepMoverPingable>();
            mover.stateParent = states;
            // Starting at state 1 puts the mover at x = 1 when it is activated.
            mover.startState = 1;
            go.SetActive(true);

            // A default parameter carries no explicit step, so the mover moves on from the start
            // state to the next one.
            mover.AppearPinged(mover, new PingParameter());
            // Ten 0.1 s frames, one second, for the move to finish at x = 2.
            for (int i = 0; i < 10; i++) PlayerLoopRunner.RunFrame(0.1f);

            Assert.Equal(new Vector3(2f, 0f, 0f), go.transform.position);
            Object.DestroyImmediate(go);
            Object.DestroyImmediate(states.gameObject);
        }

        [Fact]
        public void StepRotator_ForcedLocalRotationOfAParentedRigidbody_KeepsTheParentTurn()
        {
            var parent = new GameObject("parent").transform;
            parent.rotation = Quaternion.AngleAxis(90f, Vector3.up);
            var child = new GameObject("child");
            child.transform.SetParent(parent);
            child.transform.localRotation = Quaternion.AngleAxis(30f, Vector3.up);
            child.AddComponent<Rigidbody>();
            // The rotation target wraps the child in local space.
            var target = new StepRotator.StepRotationTarget(child.transform, Space.Self);

            // The true argument forces the rotation on the child, which has a Rigidbody.
            target.SetRotation(Quaternion.AngleAxis(10f, Vector3.up), Space.Self, true);

            // The expected world yaw of 130° is the parent's 90°, plus the child's existing local
            // 30°, plus the 10° passed in; the tolerance is 0.01°.
            Assert.True(Quaternion.Angle(Quaternion.AngleAxis(130f, Vector3.up), child.transform.rotation) < 0.01f);
            Object.DestroyImmediate(parent.gameObject);
        }

        [Fact]
        public void TargetTrigger_OnExitTurnedOnWithNothingInside_PingsTargets()
        {
            var target = new GameObject("target").AddComponent<RecordingPingable>();
            var trigger = new GameObject("trigger").AddComponent<TargetTriggerPingable>();
            trigger.triggerState = TargetTriggerPingable.TriggerState.OnExit;
            // As with the collider relay, OnExit with transmit off, using the activations list.
            trigger.transmit = false;
            trigger.activations.Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(target, PingParameterType.None), null, true));

            // Turning the trigger on while nothing is inside pings the activations at once.
            trigger.AppearPinged(trigger, new PingParameter(true));

            Assert.Equal(1, target.pings);
            Object.DestroyImmediate(trigger.gameObject);
            Object.DestroyImmediate(target.gameObject);
        }

        [Fact]
        public void VectorUtility_SegmentWithEqualEnds_GivesTheDistanceToThatPoint()
        {
            // Splat's knockback measures along a segment whose ends meet when the projector looks straight down.
            Assert.Equal(5f, global::VectorUtility.DistancePointToLineSegment(new Vector2(3f, 4f), Vector2.zero, Vector2.zero));
        }

        /// <summary>
        /// Minimal touch control for the scaler: it holds a list of sprites and exposes its
        /// creation event through a SafeAction the test can invoke by hand; Animator and Control
        /// are null.
        /// </summary>
        private sealed class FakeTouchControl : MonoBehaviour, ITouchControlNonAlloc
        {
            public readonly SafeAction created = new SafeAction();
            public TouchControlType ControlType => TouchControlType.TouchStick;
            public TouchControlAnimator Animator => null;
            public System.Collections.Generic.List<InControl.TouchSprite> TouchSprites { get; } = new System.Collections.Generic.List<InControl.TouchSprite>();
            public Transform Transform => transform;
            public Vector2 ControlOffset => Vector2.zero;
            public event System.Action OnControlCreated { add => created.Subscribe(value); remove => created.Unsubscribe(value); }
            public InControl.TouchControl Control => null;
        }

        [Fact]
        public void TouchControlScaler_UpdateBeforeTheControlIsCreated_StillScalesTheSprites()
        {
            var go = new GameObject("touch-control");
            var control = go.AddComponent<FakeTouchControl>();
            var sprite = new InControl.TouchSprite { Size = new Vector2(10f, 10f) };
            control.TouchSprites.Add(sprite);
            var scaler = go.AddComponent<TouchControlScaler>();
            // The scaler's settings are private instance fields, so they are written through
            // reflection.
            void Set(string field, object value) => typeof(TouchControlScaler).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(scaler, value);
            Set("ReferenceDPI", 160);
            Set("FallbackDPI", 320);
            Set("maxPhysicalScaling", 0.3f);

            // The first frame runs before the control reports creation, then the event fires and a
            // second frame runs.
            PlayerLoopRunner.RunFrame();
            control.created.Invoke();
            PlayerLoopRunner.RunFrame();

            // The 10-unit sprite must end at 7, which is 0.7 of its size, compared to three
            // decimal places.
            Assert.Equal(7f, sprite.Size.x, 3);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void TransformCopyPingable_InactiveCopyOntoThis_LoadLeavesThisObjectInPlace()
        {
            var target = new GameObject("copy-target");
            var copy = new GameObject("copy").AddComponent<TransformCopyPingable>();
            copy.target = target.transform;
            copy.copyValues = TransformCopyPingable.TransformValues.Position;
            // Copies position from this object to the target, and the copy is never pinged.
            copy.transformDirection = TransformCopyPingable.TransformDirection.ThisToTarget;
            var writer = new MemoryStreamStateWriter();
            // State is saved while both objects are still at the origin.
            copy.GetState(writer);

            // The target is moved after the save, before the load.
            target.transform.position = new Vector3(5f, 0f, 0f);
            copy.SetState(new MemoryStreamStateReader(writer.ToArray()));

            // Loading leaves this object at the origin rather than pulling it to the target's new
            // spot.
            Assert.Equal(Vector3.zero, copy.transform.position);
            Object.DestroyImmediate(copy.gameObject);
            Object.DestroyImmediate(target);
        }

        [Fact]
        public void TransformBezierInterpolatee_SameTSetTwice_KeepsFacingAlongThePath()
        {
            var line = new GameObject("line");
            // Two Bezier points at local z 0 and 10 under one parent, so the path runs straight
            // along +z.
            foreach (var z in new[] { 0f, 10f })
            {
                var point = new GameObject("P" + z);
                point.transform.SetParent(line.transform, false);
                point.transform.localPosition = new Vector3(0f, 0f, z);
                point.AddComponent<BezierPoint>();
            }
            // The line component is added after its point children exist.
            var bezier = line.AddComponent<BezierLine>();
            var mover = new GameObject("mover");
            mover.AddComponent<ControlledTransform>();
            var interpolatee = mover.AddComponent<TransformBezierInterpolatee>();
            interpolatee.bezierToFollow = bezier;
            // The mover faces along the path at its current position.
            interpolatee.alignForwardAlongPath = true;

            interpolatee.T = 0.5f;
            // The same T is assigned twice in a row.
            interpolatee.T = 0.5f;

            // A forward z above 0.9 means the mover still points within about 26° of +z after the
            // repeated assignment.
            Assert.True(mover.transform.forward.z > 0.9f);
            Object.DestroyImmediate(mover);
            Object.DestroyImmediate(line);
        }

        /// <summary>
        /// Counts finish callbacks and then runs an optional follow-up action, which lets a test
        /// start a new path from inside a callback.
        /// </summary>
        private sealed class RecordingAutoMoveHandler : PlayerAutoMove.IPlayerAutoMoveCallbackHandler
        {
            public int finished;
            public System.Action then;
            public short Identifier { get; set; } = -1;
            public void AutoMoveFinished(bool success) { finished++; then?.Invoke(); }
        }

        [Fact]
        public void PlayerAutoMove_FinishCallbackStartingAnotherPath_RunsTheSecondCallback()
        {
            Player.Scene();
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<ControlledAnimator>().animator = player.AddComponent<Animator>();
            // Turned off, so its Start does not call for the audio manager; TravelPath reads its speed.
            player.AddComponent<PlayerMovement>().enabled = false;
            var autoMove = player.AddComponent<PlayerAutoMove>();
            PlayerManager.EnsureExistence();
            PlayerLoopRunner.RunFrame();
            // Two nodes where the player stands: the path runs in two steps and ends.
            PlayerAutoMove.PathNode[] Here() => new[] { new PlayerAutoMove.PathNode(Vector3.zero, Quaternion.identity), new PlayerAutoMove.PathNode(Vector3.zero, Quaternion.identity) };
            var second = new RecordingAutoMoveHandler();
            // The first handler's follow-up starts a second path from within its own finish
            // callback.
            var first = new RecordingAutoMoveHandler { then = () => autoMove.TravelPath(null, Here(), callbackHandler: second) };

            autoMove.TravelPath(null, Here(), callbackHandler: first);
            // Ten 0.05 s frames for both short paths to run out.
            for (int i = 0; i < 10; i++) PlayerLoopRunner.RunFrame(0.05f);

            // Each handler finished exactly once, and the player has left the AutoWalking state
            // afterwards.
            Assert.Equal((1, 1), (first.finished, second.finished));
            Assert.False(PlayerManager.InState(PlayerState.AutoWalking));
        }

        [Fact]
        public void MorphAndSound_LoopingSequenceFinished_PlaysItAgain()
        {
            PlayerLoopRunner.Reset();
            var go = new GameObject("morph");
            go.SetActive(false);
            var source = go.AddComponent<AudioSource>();
            go.AddComponent<SkinnedMeshRenderer>();
            var morph = go.AddComponent<MorphAndSound>();
            // Plays on activation and loops, with 0.1 s between sequences.
            morph.playOnAwake = morph.looping = true;
            morph.timeBetween = 0.1f;
            // A one-second mono clip, 44100 samples at 44100 Hz, paired with a zero duration.
            morph.sounds = new[] { new Sounds { audio = AudioClip.Create("line", 44100, 1, 44100, false), duration = 0f } };
            go.SetActive(true);

            for (int i = 0; i < 2; i++) PlayerLoopRunner.RunFrame(0.05f);
            // Playing has started within two frames of activation.
            Assert.True(source.isPlaying);
            // Stops the source by hand to stand for a finished sequence.
            source.Stop();
            // Ten more frames, 0.5 s, more than the 0.1 s gap, for the loop to start the sequence
            // again.
            for (int i = 0; i < 10; i++) PlayerLoopRunner.RunFrame(0.05f);

            Assert.True(source.isPlaying);
            Object.DestroyImmediate(go);
        }

        [Fact]
        public void TrainManStateController_IdleSoonAfterBrace_KeepsTheIdleLocomotion()
        {
            PlayerLoopRunner.Reset();
            var movement = new GameObject("train-man-movement");
            // The movement object is active when its component is added, so its Awake runs before
            // it is turned off.
            movement.AddComponent<TrainManMovement>();
            movement.SetActive(false);
            var go = new GameObject("train-man");
            go.SetActive(false);
            var animator = go.AddComponent<ControlledAnimator>();
            animator.animator = go.AddComponent<Animator>();
            // The controller is given the ControlledAnimator before activation, so its Awake sees
            // it.
            go.AddComponent<TrainManStateController>().controlledAnimator = animator;
            go.SetActive(true);
            PlayerLoopRunner.RunFrame();

            // Brace blends the locomotion towards -1 over two seconds; Idle sets it to 0 at once.
            TrainManStateController.PerformAction(TrainManStateController.TrainManAction.Brace);
            PlayerLoopRunner.RunFrame(0.05f);
            TrainManStateController.PerformAction(TrainManStateController.TrainManAction.Idle);
            for (int i = 0; i < 5; i++) PlayerLoopRunner.RunFrame(0.05f);

            // After Idle and five frames the locomotion parameter reads 0, so the earlier Brace
            // blend has not kept pulling it towards -1.
            Assert.Equal(0f, animator.GetFloat(Animator.StringToHash(nameof(TrainManAnimatorParameter.LocomotionState))));
            Object.DestroyImmediate(go);
            Object.DestroyImmediate(movement);
        }

        [Fact]
        public void Windmill_WingsAtFullSpeedWhileTheHeadTurnsToAStep_BlowOnlyOnceItStops()
        {
            PlayerLoopRunner.Reset();
            var go = new GameObject("windmill");
            go.SetActive(false);
            var model = new GameObject("Model").transform;
            model.SetParent(go.transform);
            var body = new GameObject("Windmill").transform;
            // Builds the child chain Model, then Windmill, then Wings under the windmill object.
            body.SetParent(model);
            new GameObject("Wings").transform.SetParent(body);
            var east = new GameObject("east").AddComponent<RecordingPingable>();
            var windmill = go.AddComponent<Windmill>();
            windmill.enabledByDefault = true;
            // Wings at 360 with a 0.5 s acceleration time; the head's smoothing time is also 0.5
            // s.
            windmill.wingSpeed = 360f;
            windmill.wingAccelerationTime = 0.5f;
            windmill.rotationSmoothTime = 0.5f;
            // Four trigger collections, one per step; only collection 1 pings the recorder.
            windmill.affectedObjects = new[] { new BehaviourTriggerCollection(), new BehaviourTriggerCollection(), new BehaviourTriggerCollection(), new BehaviourTriggerCollection() };
            windmill.affectedObjects[1].Add(new BehaviourTrigger(BehaviourTargetType.Ping, 0f, new PingParameter(east, PingParameterType.None), null, true));
            go.SetActive(true);
            PlayerLoopRunner.RunFrame(0.05f);

            // Turned on and off again at once: the head turns on to the east step while the wings spin up.
            windmill.SetRotationActivated(true);
            PlayerLoopRunner.RunFrame(0.05f);
            windmill.SetRotationActivated(false);
            // Twelve 0.05 s frames, 0.6 s, while the head is still turning towards its step.
            for (int i = 0; i < 12; i++) PlayerLoopRunner.RunFrame(0.05f);
            // Mid-turn the index reads -1 and nothing has been pinged yet.
            Assert.Equal((-1, 0), (windmill.index, east.pings));

            // Eighty more frames, 4 s, let the head settle on step 1.
            for (int i = 0; i < 80; i++) PlayerLoopRunner.RunFrame(0.05f);
            // Once settled, the index is 1 and the east recorder is pinged exactly once.
            Assert.Equal((1, 1), (windmill.index, east.pings));
            Object.DestroyImmediate(go);
            Object.DestroyImmediate(east.gameObject);
        }

        [Fact]
        public void Vector3SmoothDamp_AngleAcrossTheZeroBoundary_TurnsTheShortWay()
        {
            var damp = new Vector3SmoothDamp();

            // From 350° to 10° with a 0.1 s smooth time, no speed cap and a 0.05 s step.
            Vector3 angles = damp.SmoothDampAngle(new Vector3(0f, 350f, 0f), new Vector3(0f, 10f, 0f), 0.1f, float.PositiveInfinity, 0.05f);

            // A y between 350 and 370 means the angle moved up through 360, the 20° short way,
            // rather than down through 180.
            Assert.True(angles.y > 350f && angles.y < 370f);
        }

        [Fact]
        public void SplashScreen_NextSceneInRestartMode_RestartsTheScene()
        {
            using var home = new TempHome();
            PlayerLoopRunner.Reset();
            UnityPlayer.Activate(UnityPlayer.PlaceManagers());
            // The thread manager is ensured alongside the placed managers before the splash runs.
            ZaldeLix.LegacyManagers.ThreadManager.EnsureExistence();
            var splash = new GameObject("splash").AddComponent<SplashScreen>();
            // The video player lives on a separate object and is assigned to the splash.
            splash.player = new GameObject("movie").AddComponent<UnityEngine.Video.VideoPlayer>();
            splash.sceneLoad.mode = SplashScreenSceneLoad.SplashScreenSceneLoadMode.RestartScene;
            bool exited = false;
            // The flag is raised when the scene manager reports leaving the level.
            SceneManager.OnExitLevel += () => exited = true;

            splash.NextScene();

            // Runs the loop until the exit is seen, with 3000 as the limit; the assert fails if it
            // never arrives.
            Assert.True(UnityTests.Launcher.Loop.RunUntil(() => exited, 3000));
            // The restart goes through the load screen rather than a direct transition.
            Assert.Equal(SceneManager.LoadMode.UseLoadscreen, SceneManager.CurrentSceneTransition.LoadMode);
            PlayerLoopRunner.Reset();
        }

        [Fact]
        public void TextFont_SwitchedToArabic_RendersRightToLeft()
        {
            using var home = new TempHome();
            Player.Scene();
            // A default font at hand, so the font load that follows the flag completes.
            var fonts = ScriptableObject.CreateInstance<LanguageToFonts>();
            // With no per-language entries, the default font entry is used.
            fonts.languages = new LanguageMap[0];
            // The font entry uses a fresh font asset and a material built with a null shader.
            var font = new LanguageMap.Font { fontAsset = ScriptableObject.CreateInstance<TMPro.TMP_FontAsset>(), material = new Material((Shader)null) };
            fonts.defaultFont = new LanguageMap { fonts = new[] { font }, bundleMapping = ScriptableObject.CreateInstance<BundleMapping>() };
            LocalizationManager.LanguageToFonts = fonts;
            var text = new GameObject("text").AddComponent<TMPro.TextMeshProUGUI>();
            text.gameObject.AddComponent<SetTextMeshProFontByLanguage>().textMeshProGUI = text;
            PlayerLoopRunner.RunFrame();

            // Switching the language sets the text to right-to-left at once, without another
            // frame.
            LocalizationManager.Language = Language.Arabic;

            Assert.True(text.isRightToLeftText);
            // The language and font table are static, so both are put back for later tests.
            LocalizationManager.Language = Language.English;
            LocalizationManager.LanguageToFonts = null;
            Object.DestroyImmediate(text.gameObject);
        }
    }
}
