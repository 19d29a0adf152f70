/*
 * Represents a comma-separated argument list as a right-nested chain, with one expression per node
 * and the rest in SecondaryArgs, so "a, b, c" becomes Args(a, Args(b, Args(c))). Callers read it
 * through GetParameterCount, GetTypes and GetValues, which walk the chain and fill lists by
 * position; the list itself has no value.
 */
using ZaldeLix.PlayScript.Tokenizing;
using System;

namespace ZaldeLix.PlayScript.Parsing.Grammar {
    public class Args : ASTNode {
        public ASTNode Expression { get; private set; }
        public Token Comma { get; private set; }
        public Args SecondaryArgs { get; private set; }

        public override string OperationString { get { return string.Empty; } }

        /// <summary>
        /// Counts nodes along the chain; for "a, b, c" the recursion adds 1 at each of three nodes,
        /// giving 3.
        /// </summary>
        public int GetParameterCount() {
            int count = 0;
            if (this.Expression != null) {
                ++count;
            }
            if (this.SecondaryArgs != null) {
                count += this.SecondaryArgs.GetParameterCount();
            }
            return count;
        }

        /// <summary>
        /// Writes the type of the argument at position index and recurses with index + 1, so the
        /// list receives entries 0 to GetParameterCount() - 1 in source order.
        /// </summary>
        public void GetTypes(PlayScriptParameterTypeList parameterTypes, Environment environment, int index = 0) {
            parameterTypes[index] = this.Expression.GetType(environment);
            if (this.SecondaryArgs != null) {
                this.SecondaryArgs.GetTypes(parameterTypes, environment, index + 1);
            }
        }

        /// <summary>
        /// Evaluates arguments left to right into positions 0 upward, in the same order as
        /// GetTypes.
        /// </summary>
        public void GetValues(PlayScriptParameterValueList parameterValues, Environment environment, int index = 0) {
            parameterValues[index] = this.Expression.Evaluate(environment);
            if (this.SecondaryArgs != null) {
                this.SecondaryArgs.GetValues(parameterValues, environment, index + 1);
            }
        }

        Args(ASTNode expression, Token comma, Args secondaryArgs)
        {
            this.Expression = expression;
            this.Comma = comma;
            this.SecondaryArgs = secondaryArgs;
        }

        public override PlayScriptValue Evaluate(Environment environment)
        {
            throw new InvalidOperationException("Can not evaluate args");
        }

        /// <summary>
        /// Evaluate always throws for an argument list, so DOT labels skip evaluation here
        /// entirely.
        /// </summary>
        protected override PlayScriptValue? SafeEvaluate(Environment environment) {
            return null;
        }

        public override int GetIndex()
        {
            return Expression.GetIndex ();
        }

        public override bool GetIsConstant() {
            return Expression.GetIsConstant () && (SecondaryArgs == null || SecondaryArgs.GetIsConstant());
        }


        /// <summary>
        /// The argument types are still computed so that a type error inside any argument throws
        /// here, but the list as a whole reports None.
        /// </summary>
        public override PlayScriptValueType GetType(Environment environment)
        {
            this.Expression.GetType(environment);
            if (this.SecondaryArgs != null)
            {
                this.SecondaryArgs.GetType(environment);
            }

            return PlayScriptValueType.None;
        }

        public override string PrettyPrint()
        {
            if (this.SecondaryArgs == null)
            {
                return this.Expression.PrettyPrint();
            }

            return string.Format("{0}, {1}", this.Expression.PrettyPrint(), this.SecondaryArgs.PrettyPrint());
        }

        /// <summary>
        /// Reduces each argument in place and returns this same node, so callers keep an Args
        /// rather than whatever node an argument reduced to.
        /// </summary>
        public Args ReduceArg()
        {
            this.Expression = this.Expression.Reduce();
            if (this.SecondaryArgs != null)
            {
                this.SecondaryArgs = this.SecondaryArgs.ReduceArg();
            }
            return this;
        }

        public override ASTNode Reduce()
        {
            return this.ReduceArg();
        }

        /// <summary>
        /// Returns false only when the first expression cannot be parsed. After a comma, the rest
        /// of the list goes through Parse, so a bad argument there is not reported as false.
        /// </summary>
        public static bool TryParse(TokenStream tokens, out Args args)
        {
            args = null;
            Expression expression;
            if (!ZaldeLix.PlayScript.Parsing.Grammar.Expression.TryParse(tokens, out expression)){
                return false;
            }
            // Without a comma, Comma stays the default token and SecondaryArgs stays null, which
            // ends the chain.
            Token comma = default(Token);
            Args secondaryArgs = null;
            if (tokens.IsCurrent(TokenType.Comma))
            {
                comma = tokens.Accept();
                secondaryArgs = Parse(tokens);
            }

            args = new Args(expression, comma, secondaryArgs);    
            return true;
        }

        public static Args Parse(TokenStream tokens)
        {
            Expression expression = ZaldeLix.PlayScript.Parsing.Grammar.Expression.Parse(tokens);
            Token comma = default(Token);
            Args secondaryArgs = null;

            if (tokens.IsCurrent(TokenType.Comma))
            {
                comma = tokens.Accept();
                secondaryArgs = Parse(tokens);
            }
            return new Args(expression, comma, secondaryArgs);
        }

        public override string GetGraphwiz(Environment environment, int indent) {
            return GetGraphwiz (environment, indent, Expression, SecondaryArgs);
        }
    }
}
