/*
 * Base class for all syntax tree nodes. Each node evaluates, type-checks, prints and reduces
 * itself and reports its source index. The shared helpers here build Graphviz DOT output, where a
 * node's identity is its full label text: type name, optional operator, evaluated value when
 * available, printed code and a hash remainder. Edges are written between these labels, and each
 * child then adds its own subtree.
 */
using System;
using System.Text;

namespace ZaldeLix.PlayScript.Parsing {
    public abstract class ASTNode  {
        public abstract PlayScriptValue Evaluate(Environment environment);

        public abstract PlayScriptValueType GetType(Environment environment);

        public abstract string PrettyPrint();

        public abstract int GetIndex();

        public abstract bool GetIsConstant();

        public abstract ASTNode Reduce();

        public abstract string GetGraphwiz (Environment environment, int indent);

        public abstract string OperationString { get; }

        /// <summary>
        /// Writes one edge line per non-null child, indented by two spaces per level, then appends
        /// each child's subtree at the next level. Null children, such as a missing right operand,
        /// are skipped in both passes.
        /// </summary>
        protected virtual string GetGraphwiz (Environment environment, int indent, params ASTNode[] children) {
            var currentNodeRepresentation = EscapeNewLine(GetStringRepresentation (environment));
            var stringBuilder = new StringBuilder ();
            if (children != null) {
                var indentString = new string(' ', 2*indent);
                foreach(var child in children) {
                    if (child != null) {
                        stringBuilder.Append (indentString);
                        stringBuilder.AppendFormat ("\"{0}\" -> \"{1}\"", currentNodeRepresentation, EscapeNewLine(child.GetStringRepresentation (environment)));
                        stringBuilder.Append ("\n");
                    }
                }
                foreach(var child in children) {
                    if (child != null) {
                        stringBuilder.Append (child.GetGraphwiz (environment, indent + 1));
                    }
                }
            }
            return stringBuilder.ToString ();
        }

        /// <summary>
        /// DOT reads the two characters backslash and n as a line break inside a quoted label, so
        /// real newlines are turned into that pair and each statement stays on one line.
        /// </summary>
        static string EscapeNewLine(string value) {
            return value.Replace ("\n", "\\n");
        }

        const string NEW_LINE = "\n";

        /// <summary>
        /// The hash remainder keeps nodes with the same type, value and code apart as separate DOT
        /// nodes, unless their remainders happen to match.
        /// </summary>
        public virtual  string GetStringRepresentation(Environment environment) {
            var value = SafeEvaluate (environment);
            return string.Format("{0}{1}\n{2}Code: {3}\nHash: {4}", this.GetType().Name, FormatOperationString(OperationString), value.HasValue ? FormatValue(value.Value) : string.Empty, this.PrettyPrint(), this.GetHashCode() % 10000);
        }

        /// <summary>
        /// Evaluates only when an environment is given or the node is constant, and turns any
        /// exception into null, so a label can still be built for nodes that fail to evaluate.
        /// </summary>
        protected virtual PlayScriptValue? SafeEvaluate(Environment environment) {
            if (environment != null || this.GetIsConstant()) {
                try {
                    return Evaluate (environment);
                } catch (Exception) {
                }
            }
            return null;
        }

        static string FormatOperationString(string operationString) {
            if (!string.IsNullOrEmpty (operationString)) {
                return string.Format (" [{0}]", operationString);
            }
            return string.Empty;
        }

        static string FormatValue(PlayScriptValue value) {
            return string.Format ("Value: {0} [{1}]\n", value.ToValueString(), value.Type);
        }
    }

}
