/*
 * Exception for an invokable name that matches no member of a type; the message names both the
 * invokable and the type.
 */
using System;

namespace ZaldeLix.Utility {
  public class InvokableNotFoundException : Exception {
    private const string FORMAT = "Invokable {0} was not found on type {1}";

    public InvokableNotFoundException(string invokable, Type type) : this(invokable, type.ToString()) { }

    public InvokableNotFoundException(string invokable, string type)
      : base(String.Format(FORMAT, invokable, type)) { }
  }
}
