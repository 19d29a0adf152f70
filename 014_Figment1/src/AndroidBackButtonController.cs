/*
 * A MonoBehaviour whose inspector-set fields hold a menu manager, a popup-or-toast choice and
 * popup options, plus a timer flag, accumulated time and first-frame flag.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AndroidBackButtonController : MonoBehaviour
{
    private const float SHORT_DURATION = 1.9f;
    private const float LONG_DURATION = 3.4f;
    [SerializeField] private MenuManager             menuManager;
    [SerializeField] private PopupType               selector;
    [SerializeField] private PopupMenuComponent.PopupOptions options;
    private bool startTimer;
    private float timeAcc;
    private bool  firstFrame = true;

    private enum PopupType
    {
        POPUP,
        TOAST
    };
}
