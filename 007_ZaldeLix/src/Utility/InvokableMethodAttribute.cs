/*
 * Method form of the invokable attribute, plus a lookup from an invokable name to a C# method
 * name.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ZaldeLix.Utility {
  [AttributeUsage(AttributeTargets.Method)]
  public class InvokableMethodAttribute : InvokableAttribute {
    public InvokableMethodAttribute(string name, string description = null)
      : base(name, description) { }

    /// <summary>
    /// Scans public instance methods and returns the C# name of the first one whose attribute name
    /// matches; returns null instead of throwing when nothing matches.
    /// </summary>
    public static string GetMethodName(Type type, string invokable) {
      foreach (var method in GetMethods(type)) {
        var attributes = method.GetCustomAttributes(typeof(InvokableMethodAttribute), true);

        foreach (var attribute in attributes) {
          var methodAttribute = attribute as InvokableMethodAttribute;

          if (methodAttribute == null) {
            continue;
          }

          if (methodAttribute.Name != invokable) {
            continue;
          }

          return method.Name;
        }
      }

      return null;
    }
  }
}
