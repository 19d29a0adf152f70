/*
 * A point in time paired with the Clock it is measured on, with Clock.GetTime supplying that
 * clock's current time. Like FrameValue, it saves the clock and the remaining time rather than the
 * absolute value, and loading adds the loaded clock's current time back. Arithmetic between two
 * TimeValues needs the same clock and throws IncompatibleClockException otherwise. A float operand
 * takes the TimeValue's clock, and a float converted on its own gets Normal.
 */
using ZaldeLix.State;

namespace ZaldeLix.Utility
{
    public struct TimeValue : IState
    {
        public float Value { get; set; }
        public Clock Clock { get; set; }
        /// <summary>
        /// True once the clock reaches Value, including the exact moment it is reached.
        /// </summary>
        public bool HasPassed => TimeSince >= 0;
        public float TimeUntil => Value - CurrentTimeValue;
        public float ClampedTimeUntil => MathUtility.ClampPositiveOrZero(TimeUntil);
        public float TimeSince => CurrentTimeValue - Value;
        public float ClampedTimeSince => MathUtility.ClampPositiveOrZero(TimeSince);
        public TimeValue CurrentTime => new TimeValue(CurrentTimeValue, Clock);
        public float CurrentTimeValue => Clock.GetTime();

        public TimeValue(float value, Clock clock)
        {
            Value = value;
            Clock = clock;
        }

        public void Set()
        {
            Set(Clock);
        }

        public void Set(Clock clock)
        {
            Value = clock.GetTime();
            Clock = clock;
        }

        /// <summary>
        /// Example: a delay of 2 while the Normal clock reads 10 gives Value 12, so HasPassed turns
        /// true at 12.
        /// </summary>
        public static TimeValue Delay(float delay, Clock clock = Utility.Clock.Normal)
        {
            return new TimeValue(clock.GetTime() + delay, clock);
        }

        public void GetState(IWriter writer)
        {
            // The clock goes out through WriteByte and comes back through ReadByte, so its values
            // must fit in a byte. The order here must match Read.
            writer.WriteByte((int) Clock);
            writer.Write(TimeUntil);
        }

        public void SetState(IReader reader)
        {
            var state = Read(reader);
            Clock = state.Clock;
            Value = state.Value;
        }

        public static TimeValue Read(IReader reader)
        {
            var clock = (Clock) reader.ReadByte();
            // Example: saved 3 seconds before it was due and read while the clock shows 50, Value
            // becomes 53.
            var time = reader.ReadSingle() + clock.GetTime();
            return new TimeValue(time, clock);
        }

        public static implicit operator float(TimeValue timeValue)
        {
            return timeValue.Value;
        }

        /// <summary>
        /// A bare float becomes a time on the Normal clock, so adding it to a TimeValue on another
        /// clock with the TimeValue + TimeValue operator throws.
        /// </summary>
        public static implicit operator TimeValue(float timeValue)
        {
            return new TimeValue(timeValue, Utility.Clock.Normal);
        }

        public static TimeValue operator +(TimeValue a, TimeValue b)
        {
            if (a.Clock != b.Clock) throw new IncompatibleClockException(a.Clock, b.Clock);
            return new TimeValue(a.Value + b.Value, a.Clock);
        }

        public static TimeValue operator +(TimeValue a, float b)
        {
            return new TimeValue(a.Value + b, a.Clock);
        }

        public static TimeValue operator +(float a, TimeValue b)
        {
            return b + a;
        }

        public static TimeValue operator -(TimeValue a, TimeValue b)
        {
            if (a.Clock != b.Clock) throw new IncompatibleClockException(a.Clock, b.Clock);
            return new TimeValue(a.Value - b.Value, a.Clock);
        }

        public static TimeValue operator -(TimeValue a, float b)
        {
            return new TimeValue(a.Value - b, a.Clock);
        }

        public static TimeValue operator -(float a, TimeValue b)
        {
            // Takes b's clock, while TimeValue - float keeps a's clock.
            return new TimeValue(a - b.Value, b.Clock);
        }
    }
}
