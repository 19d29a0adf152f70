/*
 * Exposes public unlock, launcher, achievements and restore-purchase methods that do nothing, and
 * a price getter that returns an empty string.
 */
using Managers;
using UnityEngine;

namespace Mobile
{
    public class MobileUtility : MonoBehaviour
    {
        private static bool unlockButtonClicked;

        public void UnlockGame()
        {
        }

        public void DisableLauncher()
        {
        }

        public string GetLocalizedPriceString()
        {
            return "";
        }

        public void ShowAchievementsUI()
        {
        }

        public void RestorePurchases()
        {
        }
    }
}
