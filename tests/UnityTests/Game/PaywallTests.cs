using System.Reflection;
using Figment.IAP;
using Xunit;
using ZaldeLix.Assets;

namespace UnityTests.Game
{
    /// <summary>
    /// The paywall of an in-app-purchase build (the shipped Version metadata has InAppPurchase on):
    /// nothing in the game unlocks it; only the manager's own inspector toggle does.
    /// </summary>
    [Collection("game")]
    public class PaywallTests
    {
        [Fact]
        public void IapBuild_StaysLocked_PurchaseAndRestoreDoNotUnlock()
        {
            using var home = new TempHome();
            Player.Scene();
            int unlocked = 0;
            IAPManager.OnGameUnlockPurchased += () => unlocked++;
            var level = new SceneMapping("W01_L02", null) { Name = "W01_L02" };

            Assert.NotNull(IAPManager.Instance);
            IAPManager.InitiatePurchase(IAPManager.FigmentUnlockID);
            IAPManager.RestorePurchases();
            UnityEngine.PlayerLoopRunner.RunFrame();

            Assert.False(IAPManager.GameUnlockPurchased);
            Assert.False(IAPManager.IsSceneFree(level));
            Assert.Equal(0, unlocked);

            // The editor-only toggle (a test-only call the manager provides) unlocks once.
            MethodInfo toggle = typeof(IAPManager).GetMethod("ToggleGameBought", BindingFlags.Instance | BindingFlags.NonPublic);
            toggle.Invoke(IAPManager.Instance, null);
            Assert.True(IAPManager.IsSceneFree(level));
            toggle.Invoke(IAPManager.Instance, null);
            Assert.False(IAPManager.GameUnlockPurchased);
            Assert.Equal(1, unlocked);
        }
    }
}
