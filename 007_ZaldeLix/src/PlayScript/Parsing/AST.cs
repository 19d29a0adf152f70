/*
 * Wraps the root node of a parsed expression. Parse builds the tree from tokens and requires every
 * token to be used. The other methods forward to the root node, and Reduce installs whatever node
 * the root's own reduction returns.
 */
using ZaldeLix.PlayScript.Parsing.Grammar;
using ZaldeLix.PlayScript.Tokenizing;
using System.Collections.Generic;

namespace ZaldeLix.PlayScript.Parsing {
    public class AST {
        public ASTNode RootNode { get; private set; }

        AST(ASTNode rootNode)
        {
            RootNode = rootNode;
        }

        public static AST Parse(IEnumerable<Token> tokens)
        {
            return Parse(new TokenStream(tokens));
        }

        public static AST Parse(TokenStream tokens)
        {
            var root = Expression.Parse(tokens);
            // Any token still left after the expression counts as trailing input, and the error
            // reports the first leftover token.
            if (tokens.HasToken) {
                throw new ExpectedEndOfStreamException(tokens.Current.Value);
            }
            return new AST(root);
        }

        public PlayScriptValue Evaluate(Environment environment)
        {
            return RootNode.Evaluate(environment);
        }

        public string PrettyPrint()
        {
            return RootNode.PrettyPrint();
        }

        public void Reduce()
        {
            // The root is replaced rather than reduced in place because a node's Reduce may return
            // a different node, such as a literal for a constant chain.
            this.RootNode = this.RootNode.Reduce();
        }

        public bool GetIsConstant()
        {
            return this.RootNode.GetIsConstant();
        }

        public PlayScriptValueType GetType(Environment environment)
        {
            return this.RootNode.GetType(environment);
        }

        public string GetGraphwiz(Environment environment) {
            // The root's label is written as its own statement first, so a tree with a single node
            // still shows up, and the edges from GetGraphwiz start at indent level 1.
            return string.Format ("digraph G {{\n\"{0}\"\n{1}}}", RootNode.GetStringRepresentation(environment).Replace("\n", "\\n"), RootNode.GetGraphwiz(environment, 1));
        }
    }
}
