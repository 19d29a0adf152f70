using UnityEngine;
using ZaldeLix.LegacyManagers;

namespace Figment
{
    /// <summary>
    /// The GameStateManager keeps track of the current and previous state of the game.
    /// </summary>
    public sealed class GameStateManager : MonoBehaviour
    {
        /// <summary>
        /// Get or set the current state of the game.
        /// </summary>
        public static GameState CurrentState
        {
            get
            {
                return Instance.currentState;
            }
            set
            {
                Instance.SetState(value);
            }
        }

        /// <summary>
        /// The previous state of the game.
        /// </summary>
        public static GameState PreviousState
        {
            get
            {
                return Instance.previousState;
            }
        }

        /// <summary>
        /// Helper function to test whether the player is allowed to move.
        /// </summary>
        public static bool PlayerCanMove
        {
            get
            {
                return CurrentState == GameState.Playing;
            }
        }

        private GameState currentState;
        private GameState previousState;

        #region Instance Management
        private static GameStateManager instance;

        /// <summary>
        /// The internal reference to the GameStateManager object.
        /// </summary>
        public static GameStateManager Instance
        {
            get
            {
                EnsureExistence();
                return instance;
            }
        }

        /// <summary>
        /// Ensures that the game state manager exists - or instantiates it. Called during critical times.
        /// </summary>
        public static void EnsureExistence()
        {
            if (instance != null)
            {
                return;
            }

            // An existing manager is reused, else one is created at once; unlike the audio manager
            // this is synchronous, so Instance is never null after this call.
            GameStateManager gameStateManager = FindObjectOfType<GameStateManager>();
            if (gameStateManager == null)
            {
                GameObject gameStateManagerObject = new GameObject("GameStateManager", typeof(GameStateManager));
                gameStateManager = gameStateManagerObject.GetComponent<GameStateManager>();
            }

            instance = gameStateManager;
            gameStateManager.Initialize();
        }
        #endregion

        private void Start()
        {
            if (instance == null)
            {
                instance = this;
                Initialize();
            }
            else if (instance != this)
            {
                UnityExtensions.Warning(this, "Multiple Game State Managers in scene.");
                // Only the duplicate component is destroyed, not its GameObject.
                Destroy(this);
            }
        }

        private void Initialize()
        {
            transform.parent = ManagerRoot.SceneRoot;

            // Both states start as Playing, so PreviousState equals CurrentState until the first
            // change.
            previousState = GameState.Playing;
            currentState = previousState;
        }

        /// <summary>
        /// Set the state of the game to the given state.
        /// </summary>
        /// <param name="state">The given state to transition to.</param>
        private void SetState(GameState state)
        {
            // Setting the same state again is ignored, so PreviousState always holds a different,
            // earlier state.
            if (currentState == state)
            {
                return;
            }

            previousState = currentState;
            currentState = state;
        }
    }
}
