/*
 * Represents the conditional level of the expression grammar, printed as 'cond ? then : else', or
 * passes a single logical-or operand through when no then-operator follows. Parse and TryParse
 * read one LogicalOrExpression and, if a ThenTernaryOperator comes next, two more for the
 * branches. The other methods evaluate, type-check, print and simplify the resulting tree.
 * GetIsConstant decides when a node can be computed without an environment, and both Evaluate and
 * Reduce rely on that rule so that constant subtrees can be evaluated with a null environment.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class Expression :
		ASTNode
	{
		public ASTNode PrimaryOrExpression
		{
			get;
			private set;
		}

		public ASTNode ThenOrExpression
		{
			get;
			private set;
		}

		public ASTNode ElseOrExpression
		{
			get;
			private set;
		}

		public Token ThenOperator
		{
			get;
			private set;
		}

		public Token ElseOperator
		{
			get;
			private set;
		}

		public override string OperationString
		{
			get
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// The then and else branches are either both null or both set, because only Parse and
		/// TryParse call this private constructor and they fill the two together. The methods below
		/// therefore test only ThenOrExpression and then use ElseOrExpression without a null check.
		/// </summary>
		private Expression(ASTNode primaryOrExpression, ASTNode thenOrExpression, ASTNode elseOrExpression, Token thenOperator, Token elseOperator)
		{
			this.PrimaryOrExpression = primaryOrExpression;
			this.ThenOrExpression = thenOrExpression;
			this.ElseOrExpression = elseOrExpression;
			this.ThenOperator = thenOperator;
			this.ElseOperator = elseOperator;
		}

		public override PlayScriptValue Evaluate(Environment environment)
		{
			// When both branches are constants that are strictly equal, the result does not depend
			// on the condition, so it is returned without evaluating the condition. For example,
			// 'x ? 1 : 1' yields 1 without reading x. This path applies only when the condition is
			// not itself constant.
			if ((this.ThenOrExpression != null) && this.ThenOrExpression.GetIsConstant() && this.ElseOrExpression.GetIsConstant() && !this.PrimaryOrExpression.GetIsConstant())
			{
				PlayScriptValue thenValue = this.ThenOrExpression.Evaluate(environment);
				PlayScriptValue elseValue = this.ElseOrExpression.Evaluate(environment);
				if (PlayScriptValue.StrictEquals(thenValue, elseValue))
				{
					return thenValue;
				}
			}

			PlayScriptValue orValue = this.PrimaryOrExpression.Evaluate(environment);

			if (this.ThenOrExpression == null)
			{
				return orValue;
			}

			// Only the chosen branch is evaluated. The condition is read through BooleanValue
			// here, while the Bool requirement on it is checked separately by GetType.
			return orValue.BooleanValue ? this.ThenOrExpression.Evaluate(environment) : this.ElseOrExpression.Evaluate(environment);
		}

		public override int GetIndex()
		{
			return this.PrimaryOrExpression.GetIndex();
		}

		public override bool GetIsConstant()
		{
			bool isOrConstant = this.PrimaryOrExpression.GetIsConstant();
			if (this.ThenOrExpression == null)
			{
				return isOrConstant;
			}

			// With a constant condition, the condition is evaluated with a null environment. A
			// non-Bool value makes the node non-constant; otherwise only the branch it selects
			// needs to be constant.
			if (isOrConstant)
			{
				PlayScriptValue value = this.PrimaryOrExpression.Evaluate(null);
				if (value.Type != PlayScriptValueType.Bool)
				{
					return false;
				}

				return value.BooleanValue ? this.ThenOrExpression.GetIsConstant() : this.ElseOrExpression.GetIsConstant();
			}

			// With a variable condition, the node is constant only when both branches are constant
			// and strictly equal. This is the same case that the fast path in Evaluate handles.
			return this.ThenOrExpression.GetIsConstant() && this.ElseOrExpression.GetIsConstant() && PlayScriptValue.StrictEquals(this.ThenOrExpression.Evaluate(null), this.ElseOrExpression.Evaluate(null));
		}

		public override PlayScriptValueType GetType(Environment environment)
		{
			PlayScriptValueType orType = this.PrimaryOrExpression.GetType(environment);
			if (this.ThenOrExpression == null)
			{
				return orType;
			}

			// A ternary condition must type as Bool; any other type raises UnexpectedTypeException
			// naming the condition.
			if (orType != PlayScriptValueType.Bool)
			{
				throw new UnexpectedTypeException("condition", this, orType, PlayScriptValueType.Bool);
			}

			PlayScriptValueType thenType = this.ThenOrExpression.GetType(environment);
			PlayScriptValueType elseType = this.ElseOrExpression.GetType(environment);
			// Combine yields None when the branch types do not fit together; the error names
			// the then-type as the expected one.
			PlayScriptValueType resultType = PlayScriptValueTypeUtility.Combine(thenType, elseType);
			if (resultType == PlayScriptValueType.None)
			{
				throw new UnexpectedTypeException("else-expression", this, elseType, thenType);
			}

			return resultType;
		}

		public override string PrettyPrint()
		{
			if (this.ThenOrExpression == null)
			{
				return this.PrimaryOrExpression.PrettyPrint();
			}
			return string.Format("{0} ? {1} : {2}", this.PrimaryOrExpression.PrettyPrint(), this.ThenOrExpression.PrettyPrint(), this.ElseOrExpression.PrettyPrint());
		}

		public override ASTNode Reduce()
		{
			// A constant node is folded into a SimpleLiteral computed with a null environment.
			// Otherwise the children are reduced in place, and a node without branches is replaced
			// by its reduced operand, which drops this wrapper from the tree.
			if (GetIsConstant())
			{
				return new SimpleLiteral(Evaluate(null));
			}

			this.PrimaryOrExpression = this.PrimaryOrExpression.Reduce();
			if (this.ThenOrExpression == null)
			{
				return this.PrimaryOrExpression;
			}

			this.ThenOrExpression = this.ThenOrExpression.Reduce();
			this.ElseOrExpression = this.ElseOrExpression.Reduce();
			return this;
		}

		public static bool TryParse(TokenStream tokens, out Expression expression)
		{
			// Returns false only when the condition operand cannot be parsed. Once a then-operator
			// is seen, the rest is read through Parse and Accept, exactly as in Parse below,
			// rather than being reported as false.
			expression = null;
			LogicalOrExpression orExpression;
			if (!LogicalOrExpression.TryParse(tokens, out orExpression))
			{
				return false;
			}

			LogicalOrExpression thenOrExpression = null;
			LogicalOrExpression elseOrExpression = null;
			// These default tokens stand for the absent operators when there is no ternary.
			Token thenOperator = new Token();
			Token elseOperator = new Token();
			if (tokens.IsCurrent(TokenType.ThenTernaryOperator))
			{
				thenOperator = tokens.Accept();
				// Branches are parsed as LogicalOrExpression rather than Expression, so a bare
				// ternary cannot appear directly as a branch at this level.
				thenOrExpression = LogicalOrExpression.Parse(tokens);
				elseOperator = tokens.Accept(TokenType.ElseTernaryOperator);
				elseOrExpression = LogicalOrExpression.Parse(tokens);
			}

			expression = new Expression(orExpression, thenOrExpression, elseOrExpression, thenOperator, elseOperator);
			return true;
		}

		public static Expression Parse(TokenStream tokens)
		{
			LogicalOrExpression orExpression = LogicalOrExpression.Parse(tokens);
			LogicalOrExpression thenOrExpression = null;
			LogicalOrExpression elseOrExpression = null;
			Token thenOperator = new Token();
			Token elseOperator = new Token();
			if (tokens.IsCurrent(TokenType.ThenTernaryOperator))
			{
				thenOperator = tokens.Accept();
				thenOrExpression = LogicalOrExpression.Parse(tokens);
				elseOperator = tokens.Accept(TokenType.ElseTernaryOperator);
				elseOrExpression = LogicalOrExpression.Parse(tokens);
			}

			return new Expression(orExpression, thenOrExpression, elseOrExpression, thenOperator, elseOperator);
		}

		public override string GetGraphwiz(Environment environment, int indent)
		{
			return this.GetGraphwiz(environment, indent, new ASTNode[] { this.PrimaryOrExpression, this.ThenOrExpression, this.ElseOrExpression });
		}
	}
}
