/*
 * Represents a call written as a name with an optional parenthesized argument list, such as 'f(a,
 * b)' or a bare 'f'. Parsing records the identifier, the parentheses and the Args. Evaluate and
 * GetType collect argument values or types into per-node lists and hand them, with the name, to
 * the Environment, which performs the call or reports the result type. The node is never constant,
 * so reduction only simplifies its arguments.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class FunctionInvocation :
		ASTNode
	{
		public Token Identifier
		{
			get;
			private set;
		}

		public Args Args
		{
			get;
			private set;
		}

		public Token OpenParenthesis
		{
			get;
			private set;
		}

		public Token CloseParenthesis
		{
			get;
			private set;
		}

		/// <summary>
		/// This cached list is reused by every evaluation of this node. It is rebuilt only when its
		/// Count differs from the current argument count, so Invoke receives the same instance,
		/// overwritten on each call, for as long as the count stays the same.
		/// </summary>
		private PlayScriptParameterValueList parametervalueList;
		private PlayScriptParameterValueList ParameterValueList
		{
			get
			{
				var count = this.GetParameterCount();
				if ((this.parametervalueList == null) || (this.parametervalueList.Count != count))
				{
					this.parametervalueList = new PlayScriptParameterValueList(count);
				}
				return this.parametervalueList;
			}
		}

		/// <summary>
		/// Uses the same caching rule as the value list, but holds argument types.
		/// </summary>
		private PlayScriptParameterTypeList parameterTypeList;
		private PlayScriptParameterTypeList ParameterTypeList
		{
			get
			{
				var count = this.GetParameterCount();
				if ((this.parameterTypeList == null) || (this.parameterTypeList.Count != count))
				{
					this.parameterTypeList = new PlayScriptParameterTypeList(count);
				}
				return this.parameterTypeList;
			}
		}

		public override string OperationString
		{
			get
			{
				return string.Format("{0}()", this.Identifier.Value);
			}
		}

		public FunctionInvocation(Token identifier, Args args, Token openParenthesis, Token closeParenthesis)
		{
			this.Identifier = identifier;
			this.Args = args;
			this.OpenParenthesis = openParenthesis;
			this.CloseParenthesis = closeParenthesis;
		}

		/// <summary>
		/// Args is null both for a bare name and for empty or unparsable parentheses, and each of
		/// these gives zero parameters.
		/// </summary>
		private int GetParameterCount()
		{
			if (this.Args != null)
			{
				return this.Args.GetParameterCount();
			}

			return 0;
		}

		public override PlayScriptValue Evaluate(Environment environment)
		{
			return environment.Invoke(this.Identifier.Value, this.GetParameterValues(environment));
		}

		public override int GetIndex()
		{
			return this.Identifier.StartIndex;
		}

		/// <summary>
		/// Evaluate always goes through environment.Invoke, so the node reports itself as
		/// non-constant and Reduce never replaces it with a literal.
		/// </summary>
		public override bool GetIsConstant()
		{
			return false;
		}

		public override PlayScriptValueType GetType(Environment environment)
		{
			return environment.GetType(this.Identifier.Value, this.GetParameterTypes(environment));
		}

		public override string PrettyPrint()
		{
			// Empty parentheses leave Args null, so 'f()' prints back as 'f'.
			if (this.Args == null)
			{
				return this.Identifier.Value;
			}

			return string.Format("{0}({1})", this.Identifier.Value, this.Args.PrettyPrint());
		}

		public override ASTNode Reduce()
		{
			if (this.Args != null)
			{
				this.Args = this.Args.ReduceArg();
			}
			return this;
		}

		public PlayScriptParameterTypeList GetParameterTypes(Environment environment)
		{
			// With zero parameters, Args may be null, so it is left alone and the empty list of
			// Count 0 is returned. Otherwise Args fills the slots starting at index 0.
			if (this.GetParameterCount() > 0)
			{
				this.Args.GetTypes(this.ParameterTypeList, environment, 0);
			}
			return this.ParameterTypeList;
		}

		public PlayScriptParameterValueList GetParameterValues(Environment environment)
		{
			if (this.GetParameterCount() > 0)
			{
				this.Args.GetValues(this.ParameterValueList, environment, 0);
			}
			return this.ParameterValueList;
		}

		public static bool TryParse(TokenStream tokens, out FunctionInvocation functionInvocation)
		{
			functionInvocation = null;
			if (!tokens.IsCurrent(TokenType.Identifier))
			{
				return false;
			}

			Token identifier = tokens.Accept();
			Args args = null;
			Token openParenthesis = new Token();
			Token closeParenthesis = new Token();
			

			if (tokens.IsCurrent(TokenType.OpenParenthesis))
			{
				openParenthesis = tokens.Accept();
				// An argument list that fails to parse is treated as empty, and the closing
				// parenthesis is still taken through Accept with its expected type.
				if (!Args.TryParse(tokens, out args))
				{
					args = null;
				}
				closeParenthesis = tokens.Accept(TokenType.CloseParenthesis);
			}

			functionInvocation = new FunctionInvocation(identifier, args, openParenthesis, closeParenthesis);
			return true;
		}

		public static FunctionInvocation Parse(TokenStream tokens)
		{
			// Checking for an empty stream first gives an end-of-stream error that names
			// Identifier as the expected token.
			if (!tokens.HasToken)
			{
				throw new UnexpectedEndOfStreamException(TokenType.Identifier);
			}

			Token identifier = tokens.Accept(TokenType.Identifier);
			Args args = null;
			Token openParenthesis = new Token();
			Token closeParenthesis = new Token();

			if (tokens.IsCurrent(TokenType.OpenParenthesis))
			{
				openParenthesis = tokens.Accept();
				if (!Args.TryParse(tokens, out args))
				{
					args = null;
				}
				closeParenthesis = tokens.Accept(TokenType.CloseParenthesis);
			}

			return new FunctionInvocation(identifier, args, openParenthesis, closeParenthesis);
		}

		public override string GetGraphwiz(Environment environment, int indent)
		{
			return this.GetGraphwiz(environment, indent, new ASTNode[] { this.Args });
		}
	}
}
