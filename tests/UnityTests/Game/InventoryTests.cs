/*
 * Builds a bare player scene with Player.Create inside a temporary home and checks
 * InventoryManager: where new items go, which item is active, when removal is refused, and the
 * saved layout. The second test enters the DeveloperCheats code through InControl actions, each
 * pressed for one frame. It then follows the cheat items through a save made while cheats are off.
 */
using System.Linq;
using System.Reflection;
using InControl;
using UnityEngine;
using Xunit;
using ZaldeLix.State;

namespace UnityTests.Game
{
    /// <summary>
    /// The player's inventory (InventoryManager) and the developer cheats that feed it.
    /// </summary>
    [Collection("game")]
    public class InventoryTests
    {
        [Fact]
        public void Items_AddToTheMiddle_RemoveByType_AndSaveWithTheirWorld()
        {
            using var home = new TempHome();
            Player.Create();
            InventoryManager inventory = InventoryManager.Instance;
            int added = 0;
            inventory.InventoryItemAdded += () => added++;

            // Each new item lands in the middle of the list: [BATTERY_01], then [BATTERY_02,
            // BATTERY_01], then [BATTERY_02, Grid, BATTERY_01]. The newest item, Grid, is active.
            inventory.AddInventoryItem(InventoryItemType.BATTERY_01);
            inventory.AddInventoryItem(InventoryItemType.BATTERY_02);
            // silent keeps InventoryItemAdded from firing, so the counter ends at 2.
            inventory.AddInventoryItem(new InventoryManager.InventoryItemWrapper(InventoryItemType.Grid, World.FreedomIsles), silent: true);

            Assert.Equal(new[] { InventoryItemType.BATTERY_02, InventoryItemType.Grid, InventoryItemType.BATTERY_01 }, inventory.Items);
            Assert.Equal(InventoryItemType.Grid, PlayerManager.Inventory.ActiveItem);
            Assert.Equal(2, added);
            // An item from another world is not usable here (the current world is None).
            Assert.False(inventory.RemoveInventoryItem(InventoryItemType.Grid));
            // BATTERY_02 was added with no world, so it can be removed here.
            Assert.True(inventory.RemoveInventoryItem(InventoryItemType.BATTERY_02));
            Assert.False(inventory.ContainsInventoryItem(InventoryItemType.BATTERY_02));

            // The save holds the item count, then a type and world pair for each item, with
            // BATTERY_01 written before Grid.
            var writer = new MemoryStreamStateWriter();
            inventory.GetState(writer);
            var reader = new MemoryStreamStateReader(writer.ToArray());
            Assert.Equal(2, reader.ReadInt32());
            Assert.Equal(((int)InventoryItemType.BATTERY_01, (int)World.None), (reader.ReadInt32(), reader.ReadInt32()));
            Assert.Equal(((int)InventoryItemType.Grid, (int)World.FreedomIsles), (reader.ReadInt32(), reader.ReadInt32()));
        }

        // One frame with the given actions pressed.
        static void Press(params PlayerAction[] actions)
        {
            // Clearing the flag after the frame makes the next call a new press rather than a held
            // one.
            foreach (PlayerAction action in actions) action.WasPressed = true;
            PlayerLoopRunner.RunFrame();
            foreach (PlayerAction action in actions) action.WasPressed = false;
        }

        [Fact]
        public void CheatCode_TogglesCheatItems_WhichLeaveASaveWhileCheatsAreOff()
        {
            using var home = new TempHome();
            GameObject player = Player.Create();
            // The shipped build metadata turns the codes off; the "cheats" switch turns them on.
            var arguments = typeof(ZaldeLix.Utility.CommandLineArgumentUtility).GetField("arguments", BindingFlags.NonPublic | BindingFlags.Static);
            // The static argument array gets a "cheats" entry and is set back to null in finally
            // so later tests do not inherit it.
            arguments.SetValue(null, new[] { "game", "cheats" });
            try
            {
                var cheats = new GameObject("DeveloperCheats");
                cheats.transform.SetParent(player.transform);
                cheats.AddComponent<DeveloperCheats>();
                // One frame lets the new DeveloperCheats component start before any press is made.
                PlayerLoopRunner.RunFrame();
                InputAction input = InputManager.GameAction;
                var config = SaveManager.Configuration.CheatItemsActive;
                Assert.False(config.Value);

                Press(input.Up); Press(input.Up); Press(input.Down); Press(input.Down);
                Press(input.Left); Press(input.Right); Press(input.Left);
                Press(input.Up);   // a wrong press starts the code over
                Assert.False(config.Value);
                // The full code is Up, Up, Down, Down, Left, Right, Left, Right, Dodge, Attack.
                // Finishing it turns CheatItemsActive on and fills the inventory with cheat items,
                // all with negative type values.
                foreach (var step in new[] { input.Up, input.Up, input.Down, input.Down, input.Left, input.Right, input.Left, input.Right, input.Dodge, input.Attack })
                    Press(step);

                Assert.True(config.Value);
                InventoryItemType[] cheatItems = InventoryManager.Instance.Items.ToArray();
                Assert.NotEmpty(cheatItems);
                Assert.All(cheatItems, item => Assert.True(item < 0));

                var writer = new MemoryStreamStateWriter();
                InventoryManager.Instance.GetState(writer);
                // Turning the setting off removes the cheat items at once.
                config.Value = false;
                Assert.Empty(InventoryManager.Instance.Items);
                // Loading a state that was saved with cheat items, while cheats are off, does not
                // bring them back.
                InventoryManager.Instance.SetState(new MemoryStreamStateReader(writer.ToArray()));
                Assert.Null(InventoryManager.Instance.TryGetInventoryItemInWorld(cheatItems[0]));
            }
            finally
            {
                arguments.SetValue(null, null);
            }
        }
    }
}
