/*
 * Serializable pair of a curve time and its value, used to record one peak of a curve.
 */
using System;

namespace ZaldeLix.Utility
{
    [Serializable]
    public struct Peak
    {
        public float time;
        public float value;

        public Peak(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }
}
