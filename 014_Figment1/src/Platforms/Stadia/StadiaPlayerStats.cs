/*
 * IncrementStat completes at once without using its stat argument, so awaiting it has no effect.
 */
using System.Threading.Tasks;
using UnityEngine;
using BL = ZaldeLix.BedLog;

namespace Platforms.Stadia
{
    public static class StadiaPlayerStats
    {
        public static async ValueTask IncrementStat(int stat)
        {
        }
    }
}
