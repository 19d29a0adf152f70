/*
 * Static entry point over the cheats loaded from CheatData. It caches the dictionary on first use
 * and offers case-insensitive lookup, enumeration and invocation by name.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Cheats;

namespace ZaldeLix.Cheats
{
    public static class Cheats
    {
        private static Dictionary<string, Cheat> cheatsBackingField;
        
        private static Dictionary<string, Cheat> CheatObjects
        {
            get
            {
                // LoadCheats returns a dictionary rather than null, so after the first successful
                // call every access reuses the cached one.
                return cheatsBackingField ??= CheatData.LoadCheats();
            }
        }

        public static bool InvokeCheat(string name)
        {
            if (TryGetCheat(name, out Cheat cheat))
            {
                try
                {
                    cheat.Invoke();
                    return true;
                }
                catch (Exception)
                {
                    // Any exception from the cheat method is swallowed and reported only as false,
                    // the same result as an unknown name.
                    return false;
                }
            }
            return false;
        }

        public static bool TryGetCheat(string name, out Cheat cheat)
        {
            // Lower-casing matches the keys built by CheatData. A null name throws here.
            return CheatObjects.TryGetValue(name.ToLowerInvariant(), out cheat);
        }

        public static IEnumerable<Cheat> GetCheats()
        {
            return CheatObjects.Values;
        }
    }
}
