/*
 * Hides itself on Awake once the unlock is purchased. UnlockGame starts the purchase, but sends
 * the IAP analytic only on the first click across all instances, because the flag is static.
 */
using UnityEngine;
using Figment.IAP;

public class PurchasingButtons : MonoBehaviour
{
    static bool hasClickedUnlockButton;

    void Awake()
    {
        if (IAPManager.GameUnlockPurchased)
        {
            gameObject.SetActive(false);
        }
    }

    public void UnlockGame()
    {
        IAPManager.InitiatePurchase("unlockFigment");

        if(!hasClickedUnlockButton)
        {
            AnalyticsManager.SendEvent(Analytic.IAPTransaction);
            hasClickedUnlockButton = true;
        }
    }

    public void RestorePurchase()
    {
        IAPManager.RestorePurchases();
    }
}
