/*
 * Exception for two Clock values that cannot be used together; its message names both clocks in
 * the order they were passed.
 */
using System;

namespace ZaldeLix.Utility
{
    public sealed class IncompatibleClockException : Exception
    {
        const string MESSAGE_FORMAT = "Clock: '{0}' is not compatible with clock: '{1}'";

        public IncompatibleClockException(Clock clockA, Clock clockB) :
          base(string.Format(MESSAGE_FORMAT, clockA, clockB))
        { }
    }
}
