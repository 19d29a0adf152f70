/*
 * Exception thrown by AssertAccess when a named invokable lacks the requested access; the message
 * shows the invokable, the type and the access flags as text.
 */
using System;

namespace ZaldeLix.Utility {
  public class InvokableVariableAccessException : Exception {
    private const string FORMAT = "Invokable {0} on type {1} does not have {2} access";

    public InvokableVariableAccessException(Type type, string invokable, VariableAccess access)
      : this(invokable, type.ToString(), access.ToString()) { }

    public InvokableVariableAccessException(string invokable, string type, string access)
      : base(String.Format(FORMAT, invokable, type, access)) { }
  }
}
