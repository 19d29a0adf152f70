using UnityEngine;
using Xunit;

namespace UnityTests.Game
{
    /// <summary>
    /// The activation graph: relays register with ActivatableManager, which propagates the start
    /// state from the root senders and counts each receiver's signals for its logic gate.
    /// </summary>
    [Collection("game")]
    public class ActivationTests
    {
        static ActivatableRelay Relay(short id, bool enabledByDefault = false, Logic logic = Logic.OR)
        {
            var relay = new GameObject("Relay" + id).AddComponent<ActivatableRelay>();
            relay.identifier = id;
            relay.enabledByDefault = enabledByDefault;
            relay.logic = logic;
            return relay;
        }

        [Fact]
        public void Propagation_CarriesTheRootStateThroughAnAndGate()
        {
            using var home = new TempHome();
            Player.Scene();
            ActivatableRelay source = Relay(1, enabledByDefault: true);
            ActivatableRelay middle = Relay(2);
            ActivatableRelay gate = Relay(3, logic: Logic.AND);
            source.targets.Add(middle);
            source.targets.Add(gate);
            middle.targets.Add(gate);
            PlayerLoopRunner.RunFrame();
            int propagated = 0;
            ActivatableManager.OnPropagated += () => propagated++;

            ActivatableManager.Instance.Propagate();

            Assert.True(ActivatableManager.HasPropagated);
            Assert.Equal(1, propagated);
            Assert.Equal(2, gate.minimumSignalCount);
            Assert.True(middle.Enabled);
            Assert.True(gate.Enabled);
            for (int i = 0; i < 3; i++) PlayerLoopRunner.RunFrame();
            Assert.True(gate.AppearEnabled);

            // After propagation a change travels on its own: one AND input off turns the gate off.
            middle.SetActivated(source, false, 0f);
            Assert.False(gate.Enabled);
            for (int i = 0; i < 3; i++) PlayerLoopRunner.RunFrame();
            Assert.False(gate.AppearEnabled);
            Assert.True(source.AppearEnabled);
        }
    }
}
