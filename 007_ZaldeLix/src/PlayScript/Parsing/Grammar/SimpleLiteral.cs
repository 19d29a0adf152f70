/*
 * Holds one int, float or bool constant, either read from a single literal token or wrapped around
 * an already computed value during constant folding. It is a leaf: always constant, reduces to
 * itself, evaluates without touching the environment and adds no child nodes to the graph output.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class SimpleLiteral : ASTNode
	{
		/// <summary>
		/// This token-keeping constructor is private and used by the parsers; the public one stores
		/// a default Token, so a folded literal's GetIndex comes from that default token rather
		/// than from any source position.
		/// </summary>
		SimpleLiteral (Token token, PlayScriptValue value)
		{
			Token = token;
			Value = value;
		}

		public SimpleLiteral (PlayScriptValue value)
			: this (default (Token), value) { }

		public override PlayScriptValue Evaluate (Environment environment)
		{
			return Value;
		}

		public override bool GetIsConstant ()
		{
			return true;
		}

		public override PlayScriptValueType GetType (Environment environment)
		{
			return Value.Type;
		}

		public override string PrettyPrint ()
		{
			return Value.ToValueString ();
		}

		public override ASTNode Reduce ()
		{
			return this;
		}

		public override int GetIndex ()
		{
			return Token.StartIndex;
		}

		static bool ParseBoolean (string value)
		{
			// Matching is exact and case-sensitive: only "true" and "false" are accepted, anything
			// else throws FormatException.
			switch (value)
			{
			case "true":
				return true;
			case "false":
				return false;
			default:
				throw new FormatException ("Value is not true or false");
			}
		}

		public static bool TryParse (TokenStream tokens, out SimpleLiteral literal)
		{
			literal = null;

			if (!tokens.HasToken)
			{
				return false;
			}

			// current is a copy of the token taken before Accept advances the stream, and its text
			// is what gets parsed below.
			var current = tokens.Current.Value;

			switch (current.Type)
			{
			case TokenType.IntLiteral:
				literal = new SimpleLiteral (tokens.Accept (), new PlayScriptValue (int.Parse (current.Value)));
				return true;
			case TokenType.FloatLiteral:
				// Floats parse with the invariant culture, so "1.5" means one and a half whatever
				// the machine's locale; the int branch calls int.Parse with no culture argument.
				literal = new SimpleLiteral (tokens.Accept (), new PlayScriptValue (float.Parse (current.Value, System.Globalization.CultureInfo.InvariantCulture)));
				return true;
			case TokenType.BooleanLiteral:
				literal = new SimpleLiteral (tokens.Accept (), new PlayScriptValue (ParseBoolean (current.Value)));
				return true;
			// Any other token leaves the stream untouched and returns false, so the caller can try
			// other alternatives.
			default:
				return false;
			}
		}

		public static SimpleLiteral Parse (TokenStream tokens)
		{
			if (!tokens.HasToken)
			{
				throw new UnexpectedEndOfStreamException ("SIMPLE-LITERAL");
			}

			var current = tokens.Current.Value;

			switch (current.Type)
			{
			case TokenType.IntLiteral:
				return new SimpleLiteral (tokens.Accept (), new PlayScriptValue (int.Parse (current.Value)));
			case TokenType.FloatLiteral:
				return new SimpleLiteral (tokens.Accept (), new PlayScriptValue (float.Parse (current.Value, System.Globalization.CultureInfo.InvariantCulture)));
			case TokenType.BooleanLiteral:
				return new SimpleLiteral (tokens.Accept (), new PlayScriptValue (ParseBoolean (current.Value)));
			default:
				throw new UnexpectedTokenException ("SIMPLE-LITERAL", current);
			}
		}

		public override string GetGraphwiz (Environment environment, int indent)
		{
			// A leaf has no child graph text to emit.
			return string.Empty;
		}

		public PlayScriptValue Value { get; private set; }
		public Token Token { get; private set; }

		public override string OperationString
		{
			get { return string.Empty; }
		}
	}
}
