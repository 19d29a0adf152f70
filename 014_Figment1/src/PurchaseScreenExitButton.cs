/*
 * Exit button on the purchase screen. The popup canvas is detached while a confirmation popup
 * shows. On accept, the load screen is deactivated and sceneLoader loads its scene. The canvas is
 * reattached either way.
 */
using UnityEngine;

public class PurchaseScreenExitButton : MonoBehaviour
{
    #region Fields
    [SerializeField]
    private Transform popupCanvas;
    [SerializeField]
    private PopupMenuComponent popup;
    [SerializeField]
    private PopupMenuComponent.PopupOptions popupOptions;
    [SerializeField]
    private SceneLoaderPingable sceneLoader;
    #endregion Fields

    #region Functions
    public void OnExitButtonClick()
    {
        popupCanvas.parent = null;

        popup.DoPopup(popupOptions, OnPopupDone);
    }

    private void OnPopupDone(bool accept)
    {
        if (accept)
        {
            LoadScreen.Instance.DeactivateLoadScreen();
            sceneLoader.LoadScene();
        }

        popupCanvas.parent = transform;
    }
    #endregion Functions
}
