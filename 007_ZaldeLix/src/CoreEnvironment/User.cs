/*
 * Exposes Environment.UserName and reuses it unchanged as the user identifier.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace ZaldeLix.CoreEnvironment
{
	
	public class User
	{
		public static string UserName
		{
			get { return Environment.UserName;}
		}

		public static string UserIdentifier
		{
			get { return UserName; }
		}
	}
}
