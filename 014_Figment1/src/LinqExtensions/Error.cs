/*
 * Factory helpers that build the standard exceptions for query-style code without throwing them,
 * so a caller writes throw Error.NoElements() and gets a consistent type and message.
 */
using System;

namespace LinqExtensions
{
    public static class Error
    {
        public static Exception ArgumentNull(string paramName)
        {
            return new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Empty-sequence and single-element failures map to InvalidOperationException with a fixed
        /// message.
        /// </summary>
        public static Exception NoElements()
        {
            return new InvalidOperationException("No elements");
        }

        public static Exception ArgumentOutOfRange(string paramName)
        {
            return new ArgumentOutOfRangeException(paramName);
        }

        public static Exception MoreThanOneElement()
        {
            return new InvalidOperationException("More than one element");
        }

        public static Exception NoMatch()
        {
            return new InvalidOperationException("No match");
        }

        public static Exception MoreThanOneMatch()
        {
            return new InvalidOperationException("More than one match");
        }
    }
}
