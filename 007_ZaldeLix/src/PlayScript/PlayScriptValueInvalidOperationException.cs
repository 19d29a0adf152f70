/*
 * Reports a PlayScriptValue operator receiving operand types it does not support, with one message
 * form for unary and one for binary operators. The value overloads forward only each operand's
 * Type, so the message names the operator symbol and the tags.
 */
using System;

namespace ZaldeLix.PlayScript
{
    public class PlayScriptValueInvalidOperationException : InvalidOperationException
    {
        public PlayScriptValueInvalidOperationException(string @operator, PlayScriptValue operand)
            : this(@operator, operand.Type)
        {
        }
        public PlayScriptValueInvalidOperationException(string @operator, PlayScriptValueType operand)
            : base(GetMessage(@operator, operand))
        {
        }

        /// <summary>
        /// Only the tags reach the message; the operand payloads are not included.
        /// </summary>
        public PlayScriptValueInvalidOperationException(string @operator, PlayScriptValue left, PlayScriptValue right)
            : this(@operator, left.Type, right.Type)
        {
        }
        public PlayScriptValueInvalidOperationException(string @operator, PlayScriptValueType left, PlayScriptValueType right)
            : base(GetMessage(@operator, left, right))
        {
        }

        static string GetMessage(string @operator, PlayScriptValueType operand)
        {
            return string.Format("Can not apply operator '{0}' to operand '{1}'", @operator, operand);
        }

        static string GetMessage(string @operator, PlayScriptValueType left, PlayScriptValueType right)
        {
            return string.Format("Can not apply operator '{0}' to operands '{1}' and '{2}'", @operator, left, right);
        }
    }
}
