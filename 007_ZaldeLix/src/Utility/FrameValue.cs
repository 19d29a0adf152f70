/*
 * Holds a frame number and measures it against Unity's Time.frameCount, for deadlines or
 * timestamps counted in frames. Its state is saved as the distance from the current frame rather
 * than as the absolute frame. A value restored on a different frame count therefore keeps the same
 * offset.
 */
using ZaldeLix.State;
using UnityEngine;

namespace ZaldeLix.Utility
{
    public struct FrameValue : IState {
        public int Value { get; set; }

        public static int FrameCount => Time.frameCount;
        /// <summary>
        /// Positive while the stored frame is still ahead. The clamped forms turn negative results
        /// into 0.
        /// </summary>
        public int FramesUntil => Value - Time.frameCount;
        public int ClampedFramesUntil => MathUtility.ClampPositiveOrZero(FramesUntil);
        public int FramesSince => FrameCount - Value;
        public int ClampedFramesSince => MathUtility.ClampPositiveOrZero(FramesSince);

        public FrameValue(int value) {
            Value = value;
        }

        public void Set() {
            Value = FrameCount;
        }

        public void GetState(IWriter writer) {
            // Example: Value 120 saved at frame 100 writes 20; loading it at frame 500 sets Value
            // to 520.
            writer.Write(FramesUntil);
        }

        public void SetState(IReader reader) {
            Value = reader.ReadInt32() + FrameCount;
        }

        public static implicit operator int(FrameValue frameValue) {
            return frameValue.Value;
        }

        public static FrameValue operator +(FrameValue a, FrameValue b) {
            return new FrameValue(a.Value + b.Value);
        }

        public static FrameValue operator +(FrameValue a, int b) {
            return new FrameValue(a.Value + b);
        }

        public static FrameValue operator +(int a, FrameValue b) {
            return b + a;
        }

        public static FrameValue operator -(FrameValue a, FrameValue b) {
            return new FrameValue(a.Value - b.Value);
        }

        public static FrameValue operator -(FrameValue a, int b) {
            return new FrameValue(a.Value - b);
        }

        public static FrameValue operator -(int a, FrameValue b) {
            return new FrameValue(a - b.Value);
        }
    }
}
