/*
 * Maps Clock values onto Unity's update loops and time sources. The helpers tell a caller which
 * loop should drive an update, which delta and absolute time to read, and which Clock matches an
 * Animator's update mode.
 */
using UnityEngine;

namespace ZaldeLix.Utility
{
    public static class ClockExtensions
    {
        public static bool UseUpdate(this Clock updateMode)
        {
            switch (updateMode)
            {
                case Clock.Normal: return true;
                // Besides Normal, only the values from UnscaledTime to UnscaledTime + 2 inclusive
                // run in Update.
                default: return updateMode >= Clock.UnscaledTime && updateMode <= Clock.UnscaledTime + 2;
            }
        }

        public static bool UseFixedUpdate(this Clock updateMode)
        {
            return updateMode == Clock.FixedTime;
        }

        public static float GetDeltaTime(this Clock updateMode)
        {
            switch (updateMode)
            {
                case Clock.FixedTime: return Time.fixedDeltaTime;
                default:
                    if (updateMode >= Clock.UnscaledTime && updateMode <= Clock.UnscaledTime + 2)
                    {
                        return Time.unscaledDeltaTime;
                    }
                    // Scaled delta is clamped to at least 0.001, so a Time.deltaTime of 0 returns
                    // 0.001 and callers that divide by it never get zero.
                    return Mathf.Max(0.001f, Time.deltaTime);
            }
        }

        public static float GetTime(this Clock updateMode)
        {
            switch (updateMode)
            {
                case Clock.FixedTime: return Time.fixedTime;
                // Only these two values get unscaled sources here; any other value, even one that
                // GetDeltaTime treats as unscaled, reads scaled Time.time.
                case Clock.UnscaledTime: return Time.unscaledTime;
                case Clock.RealTime: return Time.realtimeSinceStartup;
                default: return Time.time;
            }
        }

        public static Clock ToUpdateMode(this AnimatorUpdateMode updateMode)
        {
            switch (updateMode)
            {
                case AnimatorUpdateMode.Fixed: return Clock.FixedTime;
                case AnimatorUpdateMode.UnscaledTime: return Clock.UnscaledTime;
                // Any AnimatorUpdateMode other than Fixed and UnscaledTime maps to Clock.Normal.
                default: return Clock.Normal;
            }
        }
    }
}
