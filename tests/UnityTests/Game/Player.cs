using UnityEngine;

namespace UnityTests.Game
{
    /// <summary>
    /// A fresh level scene: the scene manager, and for Create a bare player (tagged object with
    /// the animator and inventory the managers read) with the input, UI and inventory managers.
    /// </summary>
    static class Player
    {
        public static void Scene()
        {
            PlayerLoopRunner.Reset();
            new GameObject("SceneManager").AddComponent<SceneManager>().sceneNames = new SceneManager.SceneNames();
        }

        // The audio manager, its default snapshots set before Awake.
        public static void Audio()
        {
            var audio = new GameObject("AudioManager");
            audio.SetActive(false);
            var snapshots = audio.AddComponent<AudioDefaultSnapshots>();
            JsonUtility.FromJsonOverwrite("{\"worldDefaults\":[]}", snapshots);
            audio.AddComponent<ZaldeLix.Audio.DeprecatedAudioManager>().defaultSnapshotHolder = snapshots;
            audio.SetActive(true);
        }

        public static GameObject Create()
        {
            Scene();
            new GameObject("InventoryManager").AddComponent<InventoryManager>();
            var input = new GameObject("InputManager").AddComponent<InputManager>();
            input.touchManager = input.gameObject.AddComponent<InControl.TouchManager>();
            var ui = new GameObject("IngameUIManager").AddComponent<IngameUIManager>();
            ui.uiEnabledGroup = ui.gameObject.AddComponent<CanvasGroup>();
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<ZaldeLix.Identifiable.ControlledAnimator>().animator = player.AddComponent<Animator>();
            player.AddComponent<PlayerInventory>();
            PlayerManager.EnsureExistence();
            PlayerLoopRunner.RunFrame();
            return player;
        }
    }
}
