/*
 * A menu button that chooses between two trigger collections on click, based on the static
 * HasSaveGame flag. Start registers the button as an activation sender and, when no save exists,
 * preloads the target scene's assets through the required SceneLoaderPingable. Propagate replays
 * the last click to the same two collections, and Receivers lists the base receivers followed by
 * both collections' receivers.
 */
using System.Collections.Generic;
using LinqExtensions;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SceneLoaderPingable))]
[RequireComponent(typeof(RaisePopupMenuPingable))]
public sealed class NewGameMenuComponent : MenuComponent
{
        public BehaviourTriggerCollection OnClickHasSaveGame;
        public BehaviourTriggerCollection OnClickNoSaveGame;

        public SceneLoaderPingable sceneLoader;
        /// <summary>
        /// Static, so one value is shared by every instance and read by both OnButtonClick and
        /// Propagate.
        /// </summary>
        public static bool HasSaveGame { get; set; }

        public override void OnButtonClick()
        {
                base.OnButtonClick();
                // With a save present but no queued entry point, the click still takes the no-save
                // branch.
                if (HasSaveGame && SceneManager.QueuedEntryPoint != null)
                {
                        OnClickHasSaveGame.Invoke(this, true);
                }
                else
                {
                        OnClickNoSaveGame.Invoke(this, true);
                }
        }

        protected override void Start()
        {
                base.Start();
                ActivatableManager.RegisterSender(this);
                if (!HasSaveGame)
                {
                        sceneLoader.PreloadSceneData();
                }
        }

        public override void Propagate()
        {
                base.Propagate();
                // Propagate checks only HasSaveGame, so each collection receives true only if the
                // button was clicked and the flag matches.
                OnClickHasSaveGame.Propagate(this, wasClicked && HasSaveGame);
                OnClickNoSaveGame.Propagate(this, wasClicked && !HasSaveGame);
        }


        public override IEnumerable<IActivationNode> Receivers => base.Receivers
                .Concat(OnClickHasSaveGame.Receivers)
                .Concat(OnClickNoSaveGame.Receivers);
}
