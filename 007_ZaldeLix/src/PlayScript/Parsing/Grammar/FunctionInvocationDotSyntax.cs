/*
 * Represents a factor optionally followed by '.name'. The dot form calls the named function
 * through the Environment with the factor's value as the only argument, so 'x.f' passes x to f.
 * Without a dot, the node only passes its UnsignedFactor through, and Reduce removes it from the
 * tree. A single-slot value list and type list are created on first use and then reused for every
 * call.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class FunctionInvocationDotSyntax :
		ASTNode
	{
		public ASTNode UnsignedFactor
		{
			get;
			private set;
		}

		public Token? Identifier
		{
			get;
			private set;
		}

		public Token Operator
		{
			get;
			private set;
		}

		private PlayScriptParameterValueList parameterValueList;
		private PlayScriptParameterValueList ParameterValueList
		{
			get
			{
				if (this.parameterValueList == null)
				{
					this.parameterValueList = new PlayScriptParameterValueList(1);
				}
				return this.parameterValueList;
			}
		}

		private PlayScriptParameterTypeList parameterTypeList;
		private PlayScriptParameterTypeList ParameterTypeList
		{
			get
			{
				if (this.parameterTypeList == null)
				{
					this.parameterTypeList = new PlayScriptParameterTypeList(1);
				}
				return this.parameterTypeList;
			}
		}

		public override string OperationString
		{
			get
			{
				if (!this.Identifier.HasValue)
				{
					return string.Empty;
				}
				// The factor is not printed here; only the called name is shown.
				return string.Format("FACTOR.{0}", this.Identifier.Value.Value);
			}
		}

		public FunctionInvocationDotSyntax(ASTNode unsignedFactor, Token? identifier, Token @operator)
		{
			this.UnsignedFactor = unsignedFactor;
			this.Identifier = identifier;
			this.Operator = @operator;
		}

		public override PlayScriptValue Evaluate(Environment environment)
		{
			PlayScriptValue value = this.UnsignedFactor.Evaluate(environment);
			if (this.Identifier == null)
			{
				return value;
			}

			// Slot 0 is overwritten on each evaluation before the shared list is passed to Invoke.
			this.ParameterValueList[0] = value;
			return environment.Invoke(this.Identifier.Value.Value, this.ParameterValueList);
		}

		public override int GetIndex()
		{
			if (this.Identifier == null)
			{
				return this.UnsignedFactor.GetIndex();
			}

			// For a call, the reported position is the start of the dot token rather than of the
			// factor.
			return this.Operator.StartIndex;
		}

		public override bool GetIsConstant()
		{
			// A dotted call goes through the environment, so only the plain factor form can be
			// constant.
			return this.Identifier == null && this.UnsignedFactor.GetIsConstant();
		}

		public override PlayScriptValueType GetType(Environment environment)
		{
			PlayScriptValueType type = this.UnsignedFactor.GetType(environment);
			if (this.Identifier == null)
			{
				return type;
			}

			// The type is resolved like the call itself: the factor's type fills slot 0 and the
			// environment looks up the name with that single parameter type.
			this.ParameterTypeList[0] = type;
			return environment.GetType(this.Identifier.Value.Value, this.ParameterTypeList);
		}

		public override string PrettyPrint()
		{
			if (this.Identifier == null)
			{
				return this.UnsignedFactor.PrettyPrint();
			}

			return string.Format("{0}.{1}", this.UnsignedFactor.PrettyPrint(), this.Identifier.Value.Value);
		}

		public override ASTNode Reduce()
		{
			if (GetIsConstant())
			{
				return new SimpleLiteral(Evaluate(null));
			}

			// The factor is reduced in place even when a call follows, and the call node itself is
			// kept.
			this.UnsignedFactor = this.UnsignedFactor.Reduce();
			if (this.Identifier == null)
			{
				return this.UnsignedFactor;
			}

			return this;
		}

		public static bool TryParse(TokenStream tokens, out FunctionInvocationDotSyntax functionInvocationDotSyntax)
		{
			functionInvocationDotSyntax = null;
			UnsignedFactor unsignedFactor;
			if (!ZaldeLix.PlayScript.Parsing.Grammar.UnsignedFactor.TryParse(tokens, out unsignedFactor))
			{
				return false;
			}

			Token dot = new Token();
			Token? identifier = null;
			// Only one '.name' suffix is read; a further dot, as in 'x.f.g', is left in the stream
			// for the caller.
			if (tokens.IsCurrent(TokenType.Dot))
			{
				dot = tokens.Accept();
				identifier = tokens.Accept(TokenType.Identifier);
			}

			functionInvocationDotSyntax = new FunctionInvocationDotSyntax(unsignedFactor, identifier, dot);
			return true;
		}

		public static FunctionInvocationDotSyntax Parse(TokenStream tokens)
		{
			UnsignedFactor unsignedFactor = ZaldeLix.PlayScript.Parsing.Grammar.UnsignedFactor.Parse(tokens);
			Token dot = new Token();
			Token? identifier = null;
			if (tokens.IsCurrent(TokenType.Dot))
			{
				dot = tokens.Accept();
				identifier = tokens.Accept(TokenType.Identifier);
			}

			return new FunctionInvocationDotSyntax(unsignedFactor, identifier, dot);
		}

		public override string GetGraphwiz(Environment environment, int indent)
		{
			return this.GetGraphwiz(environment, indent, new ASTNode[] { this.UnsignedFactor });
		}
	}
}
