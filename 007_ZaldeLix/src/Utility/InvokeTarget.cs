/*
 * Serializable pairing of a Unity object with an invokable name, which subclasses resolve to a
 * real C# member name. GetName first checks that both parts are set, then calls the subclass
 * lookup. That lookup can use the per-type name cache kept here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZaldeLix.Reflection;
using UnityEngine;

namespace ZaldeLix.Utility {
  [Serializable]
  public abstract class InvokeTarget : IErrorCheck {
    public UnityEngine.Object target;
    public string invokable;

    protected abstract string GetNameCached(Type type, string invokable);
    protected abstract string GetNameInternal(Type type, string invokable);

    /// <summary>
    /// Unity's overloaded null check also treats a destroyed object as unset.
    /// </summary>
    protected virtual void AssertState() {
      if (target == null) {
        throw new InvalidOperationException("Target is not set");
      }

      if (String.IsNullOrEmpty(invokable)) {
        throw new InvalidOperationException("Invokable is not set");
      }
    }

    public string GetName() {
      AssertState();

      return GetNameCached(target.GetType(), invokable);
    }

    private static Dictionary<string, string> GetInvokableToName(Type type, Dictionary<Type, Dictionary<string, string>> dictionary) {
      Dictionary<string, string> invokableToName;

      if (!dictionary.TryGetValue(type, out invokableToName)) {
        invokableToName = new Dictionary<string, string>();
        dictionary.Add(type, invokableToName);
      }

      return invokableToName;
    }

    /// <summary>
    /// Caches results per type and then per invokable. Only non-empty names are stored, so a failed
    /// lookup logs an error each time and is retried on the next call.
    /// </summary>
    protected virtual string GetNameCached(Type type, string invokable, Dictionary<Type, Dictionary<string, string>> dictionary) {
      var invokableToName = GetInvokableToName(type, dictionary);
      string name;

      if (!invokableToName.TryGetValue(invokable, out name)) {
        name = GetNameInternal(type, invokable);

        if (!String.IsNullOrEmpty(name)) {
          invokableToName.Add(invokable, name);
        } else {
          Debug.LogErrorFormat("Could not get name for {0}", invokable);
        }
      }

      return name;
    }

    /// <summary>
    /// Passes the builder through checks on target and invokable and returns the result for
    /// chaining.
    /// </summary>
    public virtual StringBuilder ErrorCheck(StringBuilder builder) {
      builder = builder.AddToBuilderNotNull(target, "Target");
      builder = builder.AddToBuilderNotNullOrEmpty(invokable, "Invokable");

      return builder;
    }

    /// <summary>
    /// Prints NULL for whichever part is missing, for example "Fire of NULL".
    /// </summary>
    public override string ToString() {
      return String.Format("{0} of {1}", !String.IsNullOrEmpty(invokable) ? invokable : "NULL",
          target != null ? target.name : "NULL");
    }
  }
}
