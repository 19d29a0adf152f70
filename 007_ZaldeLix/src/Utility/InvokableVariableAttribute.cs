/*
 * Marks a property or field as invokable and records which access callers may use when filtering
 * or asserting against it.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Utility {
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
  public class InvokableVariableAttribute : InvokableAttribute {
    public VariableAccess Access { get; private set; }

    public InvokableVariableAttribute(VariableAccess access, string name, string description = null)
        : base(name, description) {
      Access = access;
    }
  }
}
