/*
 * Represents operands joined by logical and, or passes a single operand through when no
 * and-operator follows. Parsing recurses on the right, so 'a && b && c' becomes a && (b && c), and
 * each link holds a BitwiseOrExpression and the rest of the chain. A constant false on either side
 * makes the whole node constant. Evaluate and Reduce use the same rule to skip or drop operands
 * that cannot change the result, and GetType requires both sides to be Bool.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class LogicalAndExpression :
		ASTNode
	{
		public ASTNode BitwiseOrExpression
		{
			get;
			private set;
		}

		public ASTNode SecondaryAndExpression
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
				if (this.SecondaryAndExpression == null)
				{
					return string.Empty;
				}

				// Returns the token type's enum name, not the operator symbol.
				return this.Operator.Type.ToString();
			}
		}

		public LogicalAndExpression(ASTNode bitwiseOrExpression, LogicalAndExpression secondaryAndExpression, Token @operator)
		{
			this.BitwiseOrExpression = bitwiseOrExpression;
			this.SecondaryAndExpression = secondaryAndExpression;
			this.Operator = @operator;
		}

		public override PlayScriptValue Evaluate(Environment environment)
		{
			// When the right side is a constant false, the result is false whatever the left side
			// is, so the left side is not evaluated. For example, 'x && false' returns that false
			// value without reading x, which also lets Reduce fold such a node with a null
			// environment.
			if ((this.SecondaryAndExpression != null) && this.SecondaryAndExpression.GetIsConstant() && !this.BitwiseOrExpression.GetIsConstant())
			{
				PlayScriptValue secondary = this.SecondaryAndExpression.Evaluate(environment);
				if (!secondary.BooleanValue)
				{
					return secondary;
				}
			}

			PlayScriptValue orValue = this.BitwiseOrExpression.Evaluate(environment);
			if (this.SecondaryAndExpression == null)
			{
				return orValue;
			}
			// C# && short-circuits, so a false left side means the right side is never evaluated,
			// as in 'false && x'.
			return new PlayScriptValue(orValue.BooleanValue && this.SecondaryAndExpression.Evaluate(environment).BooleanValue);
		}

		public override int GetIndex()
		{
			if (this.SecondaryAndExpression == null)
			{
				return this.BitwiseOrExpression.GetIndex();
			}

			return this.Operator.StartIndex;
		}

		/// <summary>
		/// The node is constant when both sides are constant, or when either side is a constant
		/// Bool false. Only sides already known to be constant are evaluated, always with a null
		/// environment.
		/// </summary>
		public override bool GetIsConstant()
		{
			bool first = this.BitwiseOrExpression.GetIsConstant();
			bool second = (this.SecondaryAndExpression == null) || this.SecondaryAndExpression.GetIsConstant();
			if (first && second)
			{
				return true;
			}

			if (first)
			{
				PlayScriptValue firstValue = this.BitwiseOrExpression.Evaluate(null);
				if ((firstValue.Type == PlayScriptValueType.Bool) && !firstValue.BooleanValue)
				{
					return true;
				}
			}

			if (second && (this.SecondaryAndExpression != null))
			{
				PlayScriptValue secondValue = this.SecondaryAndExpression.Evaluate(null);
				if ((secondValue.Type == PlayScriptValueType.Bool) && !secondValue.BooleanValue)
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
			PlayScriptValueType result = this.BitwiseOrExpression.GetType(environment);
			if (this.SecondaryAndExpression == null)
			{
				return result;
			}

			if (result != PlayScriptValueType.Bool)
			{
				throw new UnexpectedTypeException("left operand", this, result, PlayScriptValueType.Bool);
			}

			PlayScriptValueType other = this.SecondaryAndExpression.GetType(environment);
			if (other != PlayScriptValueType.Bool)
			{
				throw new UnexpectedTypeException("right operand", this, other, PlayScriptValueType.Bool);
			}

			return PlayScriptValueType.Bool;
		}

		public override string PrettyPrint()
		{
			if (this.SecondaryAndExpression == null)
			{
				return this.BitwiseOrExpression.PrettyPrint();
			}
			return string.Format("{0} && {1}", this.BitwiseOrExpression.PrettyPrint(), this.SecondaryAndExpression.PrettyPrint());
		}

		public override ASTNode Reduce()
		{
			if (GetIsConstant())
			{
				return new SimpleLiteral(Evaluate(null));
			}

			this.BitwiseOrExpression = this.BitwiseOrExpression.Reduce();
			// A missing or constant-true right side leaves just the reduced left operand, so 'x &&
			// true' reduces to x.
			if ((this.SecondaryAndExpression == null) || (this.SecondaryAndExpression.GetIsConstant() && this.SecondaryAndExpression.Evaluate(null).BooleanValue))
			{
				return this.BitwiseOrExpression;
			}

			this.SecondaryAndExpression = this.SecondaryAndExpression.Reduce();
			// In the same way, a constant-true left side leaves only the reduced right side, so
			// 'true && y' reduces to y.
			if (this.BitwiseOrExpression.GetIsConstant())
			{
				if (this.BitwiseOrExpression.Evaluate(null).BooleanValue)
				{
					return this.SecondaryAndExpression;
				}
			}

			return this;
		}

		public static bool TryParse(TokenStream tokens, out LogicalAndExpression andExpression)
		{
			andExpression = null;
			BitwiseOrExpression bitwiseOrExpression;
			if (!ZaldeLix.PlayScript.Parsing.Grammar.BitwiseOrExpression.TryParse(tokens, out bitwiseOrExpression))
			{
				return false;
			}

			LogicalAndExpression secondaryAndExpression = null;
			Token op = new Token();
			if (tokens.IsCurrent(TokenType.LogicalAnd))
			{
				op = tokens.Accept();
				// The right side is read with Parse, so once an and-operator is consumed, a bad
				// right operand is not reported as false by TryParse.
				secondaryAndExpression = Parse(tokens);
			}

			andExpression = new LogicalAndExpression(bitwiseOrExpression, secondaryAndExpression, op);
			return true;
		}

		public static LogicalAndExpression Parse(TokenStream tokens)
		{
			BitwiseOrExpression bitwiseOrExpression = ZaldeLix.PlayScript.Parsing.Grammar.BitwiseOrExpression.Parse(tokens);
			LogicalAndExpression secondaryAndExpression = null;
			Token op = new Token();
			if (tokens.IsCurrent(TokenType.LogicalAnd))
			{
				op = tokens.Accept();
				secondaryAndExpression = Parse(tokens);
			}

			return new LogicalAndExpression(bitwiseOrExpression, secondaryAndExpression, op);
		}

		public override string GetGraphwiz(Environment environment, int indent)
		{
			return this.GetGraphwiz(environment, indent, new ASTNode[] { this.BitwiseOrExpression, this.SecondaryAndExpression });
		}
	}
}
