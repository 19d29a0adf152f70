// Stand-in for UnityEngine.Assertions (Unity engine): Assert methods that throw AssertionException when a check fails.
using System;

namespace UnityEngine.Assertions
{
	public partial class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
	}

	public static partial class Assert
	{
		/// <summary>
		/// Checks run and throw in every build here; Unity's Assert methods are compiled away
		/// without UNITY_ASSERTIONS.
		/// </summary>
		static void Check(bool ok, string what, string message) { if (!ok) throw new AssertionException(what, message); }
		public static void IsTrue(bool condition, string message = null) => Check(condition, "Value was False", message);
		public static void IsFalse(bool condition, string message = null) => Check(!condition, "Value was True", message);
		public static void IsNull(object value, string message = null) => Check(value == null || value is Object o && o == null, "Value was not Null", message);
		public static void IsNotNull(object value, string message = null) => Check(!(value == null || value is Object o && o == null), "Value was Null", message);
		public static void AreEqual<T>(T expected, T actual, string message = null) => Check(Equals(expected, actual), $"Values are not equal. Expected: {expected} == {actual}", message);
		public static void AreNotEqual<T>(T expected, T actual, string message = null) => Check(!Equals(expected, actual), $"Values are equal. Expected: {expected} != {actual}", message);
	}
}
