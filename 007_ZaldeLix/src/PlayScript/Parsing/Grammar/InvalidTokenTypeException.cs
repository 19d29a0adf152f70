/*
 * Builds an exception whose message names the grammar construct being parsed and the offending
 * token type.
 */
using System;
using ZaldeLix.PlayScript.Tokenizing;

namespace ZaldeLix.PlayScript.Parsing.Grammar
{
	public class InvalidTokenTypeException :
		Exception
	{
		public InvalidTokenTypeException(string grammarConstruct, TokenType tokenType) :
		base(GetMessage(grammarConstruct, tokenType))
		{
		}

		private static string GetMessage(string grammarConstruct, TokenType tokenType)
		{
			return string.Format("Invalid token type for {0}: {1}", grammarConstruct, tokenType);
		}
	}
}
