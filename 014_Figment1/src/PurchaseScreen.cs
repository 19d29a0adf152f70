/*
 * Base for purchase screens. Enabling detaches the background to the root at unit scale and
 * unpauses the game. Disabling reattaches it under this screen and pauses.
 */
using UnityEngine;

public abstract class PurchaseScreen : MonoBehaviour
{
    #region Unity

    [SerializeField]
    private Transform backgroundController;

    #endregion Unity

    #region Functions

    public void EnableScreen()
    {
        backgroundController.parent = null;
        backgroundController.localScale = Vector3.one;

        TimeManager.Instance.UnPauseGame();
    }

    public void DisableScreen()
    {
        backgroundController.parent = transform;

        TimeManager.Instance.PauseGame();
    }

    #endregion Functions
}
