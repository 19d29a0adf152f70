using System;
using Xunit;
using ZaldeLix.State;

namespace UnityTests.T8
{
    [Collection("t8")]
    public class InventoryTests
    {
        [Fact]
        public void Probe()
        {
            using var home = new TempHome();
            var player = Player.Create();
            InventoryManager inventory = InventoryManager.Instance;
            Assert.NotNull(inventory);
            Assert.True(PlayerManager.PlayerExists);
            inventory.AddInventoryItem(InventoryItemType.BATTERY_01);
            Assert.Single(inventory.Items);
        }
    }
}
