/*
 * Opens the pause menu through the in-game UI manager.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour
{
    public void ActivateMenu()
    {
        IngameUIManager.PauseMenu.ActivateMenu();
    }
}
