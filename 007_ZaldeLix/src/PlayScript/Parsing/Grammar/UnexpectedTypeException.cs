using System;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
    /// <summary>
    /// Thrown when an unexpected value type is encountered somewhere.
    /// </summary>
    public class UnexpectedTypeException : Exception
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The parsing context.</param>
        /// <param name="node">The cause of the exception.</param>
        /// <param name="actual">The actual type.</param>
        /// <param name="desired">The desired type.</param>
        public UnexpectedTypeException(string context, ASTNode node, PlayScriptValueType actual,
            PlayScriptValueType desired)
            : this(context, node, actual, desired.ToString())
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="context">The parsing context.</param>
        /// <param name="node">The cause of the exception.</param>
        /// <param name="actual">The actual type.</param>
        /// <param name="desired">The desired type.</param>
        public UnexpectedTypeException(string context, ASTNode node, PlayScriptValueType actual, string desired)
            : base(GetMessage(context, node, actual, desired))
        {
        }

        /// <summary>
        /// Shared by both constructors so the message format is defined in one place; node is
        /// formatted through its ToString.
        /// </summary>
        private static string GetMessage(string context, ASTNode node, PlayScriptValueType actual, string desired)
        {
            // For example, context "condition", actual Bool and desired "Number" yield "Invalid
            // type for condition on <node>. Got 'Bool' expected 'Number'".
            return string.Format("Invalid type for {0} on {1}. Got '{2}' expected '{3}'", context, node, actual,
                desired);
        }
    }
}
