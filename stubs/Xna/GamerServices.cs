// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA Xbox LIVE sign-in and marketplace): no service; trial stays on, nothing is purchased.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public static class Guide
    {
        static bool isTrialMode = true;

        /// <summary>Always true here: no licence can be bought. Only a test may set it off.</summary>
        public static bool IsTrialMode { get { return isTrialMode; } }

        public static bool IsVisible { get { return false; } }

        /// <summary>Counts the calls; the marketplace never completes a purchase.</summary>
        public static int MarketplaceShown { get; private set; }

        public static void ShowMarketplace(PlayerIndex player) { MarketplaceShown++; }

        /// <summary>For tests only (the full-version paths).</summary>
        public static void SetTrialModeForTest(bool trial) { isTrialMode = trial; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class SignedInGamer
    {
        public PlayerIndex PlayerIndex { get; internal set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public class SignedInGamerCollection
    {
        readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        /// <summary>A local profile per pad, none of which may purchase.</summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                if (!gamers.TryGetValue(index, out SignedInGamer g))
                    gamers[index] = g = new SignedInGamer { PlayerIndex = index };
                return g;
            }
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }
}
