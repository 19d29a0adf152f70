/*
 * Reports reading a PlayScriptValue through a getter whose type does not match its tag, with a
 * message naming the actual and requested tags.
 */
using System;

namespace ZaldeLix.PlayScript
{
    public class PlayScriptValueInvalidCastException : InvalidCastException
    {
        public PlayScriptValueInvalidCastException(PlayScriptValueType actual, PlayScriptValueType desired)
            : base(GetMessage(actual, desired))
        {

        }
        static string GetMessage(PlayScriptValueType actual, PlayScriptValueType desired)
        {
            return string.Format("Cannot convert type '{0}' to '{1}'", actual, desired);
        }
    }
}
