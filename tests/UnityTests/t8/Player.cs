using UnityEngine;

namespace UnityTests.T8
{
    /// <summary>
    /// A bare player (tagged object with the animator and inventory the managers read) and fresh
    /// player/inventory managers, as a level scene would hold them.
    /// </summary>
    static class Player
    {
        public static GameObject Create()
        {
            PlayerLoopRunner.Reset();
            new GameObject("SceneManager").AddComponent<SceneManager>().sceneNames = new SceneManager.SceneNames();
            new GameObject("InventoryManager").AddComponent<InventoryManager>();
            if (Object.FindObjectOfType<InputManager>() == null)
            {
                var input = new GameObject("InputManager").AddComponent<InputManager>();
                input.touchManager = input.gameObject.AddComponent<InControl.TouchManager>();
            }
            if (Object.FindObjectOfType<IngameUIManager>() == null)
            {
                var ui = new GameObject("IngameUIManager").AddComponent<IngameUIManager>();
                ui.uiEnabledGroup = ui.gameObject.AddComponent<CanvasGroup>();
            }
            var player = new GameObject("Player") { tag = "Player" };
            player.AddComponent<ZaldeLix.Identifiable.ControlledAnimator>().animator = player.AddComponent<Animator>();
            player.AddComponent<PlayerInventory>();
            PlayerManager.EnsureExistence();
            PlayerLoopRunner.RunFrame();
            return player;
        }
    }
}
