/*
 * A 64-bit linear congruential generator. Each call sets Seed to MULTIPLIER * Seed + INCREMENT,
 * wrapping on overflow as unchecked ulong arithmetic does. A seed of 0 means the clock's ticks are
 * used instead. Such unseeded instances neither save nor restore their sequence.
 */
using System;
using ZaldeLix.State;

namespace ZaldeLix.Utility
{
    public class LCGRandom : Randomness.Random
    {
        private const ulong MULTIPLIER = 2862933555777941757;
        private const ulong INCREMENT = 3037000493;
        public ulong Seed { get; set; }
        private ulong OriginalSeed { get; set; }

        public LCGRandom() : this(0)
        {
        }

        public LCGRandom(ulong seed)
        {
            OriginalSeed = seed;
            Seed = OriginalSeed != 0 ? OriginalSeed : CreateSeed();
        }

        public override ulong GetULong()
        {
            return Seed = MULTIPLIER * Seed + INCREMENT;
        }

        public override void GetState(IWriter writer)
        {
            // Nothing is written when unseeded, and SetState then reseeds from the clock without
            // reading, so reader and writer stay in step.
            if (OriginalSeed != 0) writer.Write(Seed);
        }

        public override void SetState(IReader reader)
        {
            if (OriginalSeed != 0)
                Seed = reader.ReadUInt64();
            else
                Seed = CreateSeed();
        }

        private static ulong CreateSeed()
        {
            return (ulong) DateTime.Now.Ticks;
        }
    }
}
