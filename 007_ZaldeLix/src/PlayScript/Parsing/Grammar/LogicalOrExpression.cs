/*
 * Represents logical or over operands produced by LogicalAndExpression, which makes && bind
 * tighter than ||, or passes a single operand through when no or-operator follows. Parsing
 * recurses on the right, so 'a || b || c' becomes a || (b || c). A constant true on either side
 * makes the node constant. Evaluate uses this to skip the left side and Reduce uses it to fold the
 * node into a SimpleLiteral, while GetType requires Bool on both sides.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class LogicalOrExpression :
		ASTNode
	{
		public ASTNode LogicalAndExpression
		{
			get;
			private set;
		}

		public ASTNode SecondaryLogicalOrExpression
		{
			get;
			private set;
		}

		public Token Operator
		{
			get;
			private set;
		}
	
		public override string OperationString
		{
			get
			{
				if (this.SecondaryLogicalOrExpression == null)
				{
					return string.Empty;
				}

				// Returns the token type's enum name, not the operator symbol.
				return this.Operator.Type.ToString();
			}
		}

		public LogicalOrExpression(ASTNode logicalAndExpression, ASTNode secondaryLogicalOrExpression, Token @operator)
		{
			this.LogicalAndExpression = logicalAndExpression;
			this.SecondaryLogicalOrExpression = secondaryLogicalOrExpression;
			this.Operator = @operator;
		}

		public override PlayScriptValue Evaluate(Environment environment)
		{
			// For 'x || true', the constant true from the right side is returned without
			// evaluating x. A constant false right side falls through to the normal path.
			if ((this.SecondaryLogicalOrExpression != null) && this.SecondaryLogicalOrExpression.GetIsConstant() && !this.LogicalAndExpression.GetIsConstant())
			{
				PlayScriptValue secondary = this.SecondaryLogicalOrExpression.Evaluate(environment);
				if (secondary.BooleanValue)
				{
					return secondary;
				}
			}

			PlayScriptValue orValue = this.LogicalAndExpression.Evaluate(environment);
			if (this.SecondaryLogicalOrExpression == null)
			{
				return orValue;
			}
			// C# || stops after a true left side, so in 'true || x' the right side is never
			// evaluated, which lets such a node be folded with a null environment.
			return new PlayScriptValue(orValue.BooleanValue || this.SecondaryLogicalOrExpression.Evaluate(environment).BooleanValue);
		}

		public override int GetIndex()
		{
			if (this.SecondaryLogicalOrExpression == null)
			{
				return this.LogicalAndExpression.GetIndex();
			}

			return this.Operator.StartIndex;
		}

		/// <summary>
		/// The node is constant when both sides are constant, or when either side is a constant
		/// Bool true. Only sides already known to be constant are evaluated, always with a null
		/// environment.
		/// </summary>
		public override bool GetIsConstant()
		{
			bool first = this.LogicalAndExpression.GetIsConstant();
			bool second = (this.SecondaryLogicalOrExpression == null) || this.SecondaryLogicalOrExpression.GetIsConstant();
			if (first && second)
			{
				return true;
			}

			if (first)
			{
				PlayScriptValue firstValue = this.LogicalAndExpression.Evaluate(null);
				if ((firstValue.Type == PlayScriptValueType.Bool) && firstValue.BooleanValue)
				{
					return true;
				}
			}

			if (second && (this.SecondaryLogicalOrExpression != null))
			{
				PlayScriptValue secondValue = this.SecondaryLogicalOrExpression.Evaluate(null);
				if ((secondValue.Type == PlayScriptValueType.Bool) && secondValue.BooleanValue)
				{
					return true;
				}
			}

			return false;
		}

		public override PlayScriptValueType GetType(Environment environment)
		{
			// Without an operator, the operand's own type passes through. With one, both sides
			// must type as Bool and the result is Bool.
			PlayScriptValueType result = this.LogicalAndExpression.GetType(environment);
			if (this.SecondaryLogicalOrExpression == null)
			{
				return result;
			}

			if (result != PlayScriptValueType.Bool)
			{
				throw new UnexpectedTypeException("left operand", this, result, PlayScriptValueType.Bool);
			}

			PlayScriptValueType other = this.SecondaryLogicalOrExpression.GetType(environment);
			if (other != PlayScriptValueType.Bool)
			{
				throw new UnexpectedTypeException("right operand", this, other, PlayScriptValueType.Bool);
			}

			return PlayScriptValueType.Bool;
		}

		public override string PrettyPrint()
		{
			if (this.SecondaryLogicalOrExpression == null)
			{
				return this.LogicalAndExpression.PrettyPrint();
			}
			return string.Format("{0} || {1}", this.LogicalAndExpression.PrettyPrint(), this.SecondaryLogicalOrExpression.PrettyPrint());
		}

		public override ASTNode Reduce()
		{
			if (GetIsConstant())
			{
				return new SimpleLiteral(Evaluate(null));
			}

			// A constant-false side is kept: 'x || false' reduces both operands in place and
			// returns this node.
			this.LogicalAndExpression = this.LogicalAndExpression.Reduce();
			if (this.SecondaryLogicalOrExpression == null)
			{
				// With no operator, the wrapper is replaced by its reduced operand.
				return this.LogicalAndExpression;
			}

			this.SecondaryLogicalOrExpression = this.SecondaryLogicalOrExpression.Reduce();
			return this;
		}

		public static bool TryParse(TokenStream tokens, out LogicalOrExpression orExpression)
		{
			orExpression = null;
			LogicalAndExpression logicalAndExpression;
			if (!ZaldeLix.PlayScript.Parsing.Grammar.LogicalAndExpression.TryParse(tokens, out logicalAndExpression))
			{
				return false;
			}

			LogicalOrExpression secondaryLogicalOrExpression = null;
			Token op = new Token();
			if (tokens.IsCurrent(TokenType.LogicalOr))
			{
				op = tokens.Accept();
				// The rest of the chain is read with Parse, so once an or-operator is consumed, a
				// bad right operand is not reported as false by TryParse.
				secondaryLogicalOrExpression = Parse(tokens);
			}

			orExpression = new LogicalOrExpression(logicalAndExpression, secondaryLogicalOrExpression, op);
			return true;
		}

		public static LogicalOrExpression Parse(TokenStream tokens)
		{
			LogicalAndExpression logicalAndExpression = ZaldeLix.PlayScript.Parsing.Grammar.LogicalAndExpression.Parse(tokens);
			LogicalOrExpression secondaryLogicalOrExpression = null;
			Token op = new Token();
			if (tokens.IsCurrent(TokenType.LogicalOr))
			{
				op = tokens.Accept();
				secondaryLogicalOrExpression = Parse(tokens);
			}

			return new LogicalOrExpression(logicalAndExpression, secondaryLogicalOrExpression, op);
		}

		public override string GetGraphwiz(Environment environment, int indent)
		{
			return this.GetGraphwiz(environment, indent, new ASTNode[] { this.LogicalAndExpression, this.SecondaryLogicalOrExpression });
		}
	}
}
