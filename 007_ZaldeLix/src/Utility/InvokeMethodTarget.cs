/*
 * Serializable target that calls a parameterless invokable method on a Unity object, first
 * resolving the invokable name to the C# method name.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Reflection;

namespace ZaldeLix.Utility {
  [Serializable]
  public class InvokeMethodTarget : InvokeTarget {
    private static readonly Dictionary<Type, Dictionary<string, string>> TYPE_TO_INVOKABLE_MAP =
        new Dictionary<Type, Dictionary<string, string>>();

    protected override string GetNameInternal(Type type, string invokable) {
      return InvokableMethodAttribute.GetMethodName(type, invokable);
    }

    public void Invoke() {
      target.InvokeVoid(GetName());
    }

    /// <summary>
    /// Resolves the name by reflection on every call.
    /// </summary>
    protected override string GetNameCached(Type type, string invokable) {
      return InvokableMethodAttribute.GetMethodName(type, invokable);
    }
  }
}
