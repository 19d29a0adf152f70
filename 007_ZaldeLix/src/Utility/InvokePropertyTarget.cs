/*
 * Concrete serializable property targets, each fixing the generic value type to one kind of value;
 * the enum variant also resolves the member's actual enum type.
 */
using System;
using ZaldeLix.Rendering;
using ZaldeLix.Reflection;
using UnityEngine;

namespace ZaldeLix.Utility {
  [Serializable]
  public class InvokeBoolPropertyTarget : InvokePropertyTarget<Boolean> { }

  [Serializable]
  public class InvokeColorPropertyTarget : InvokePropertyTarget<Color> { }

  [Serializable]
  public class InvokeEnumPropertyTarget : InvokePropertyTarget<Enum> {
    /// <summary>
    /// Null when there is no target; otherwise the declared type of the invokable member, which
    /// throws if the name is unknown.
    /// </summary>
    public Type EnumType {
      get {
        if (target == null)
          return null;

        return InvokableAttribute.GetEnumType(target.GetType(), invokable);
      }
    }

    /// <summary>
    /// Converts the general Enum value to the member's own enum type by its underlying number
    /// before setting it.
    /// </summary>
    protected override void SetInternal(Enum value) {
      target.SetValue(GetName(), Enum.ToObject(EnumType, value));
    }
  }

  [Serializable]
  public class InvokeFloatPropertyTarget : InvokePropertyTarget<float> { }

  [Serializable]
  public class InvokeGameObjectPropertyTarget : InvokePropertyTarget<GameObject> { }

  [Serializable]
  public class InvokeIMaterialPropertyTarget : InvokePropertyTarget<IMaterial> { }

  [Serializable]
  public class InvokeIntPropertyTarget : InvokePropertyTarget<int> { }

  [Serializable]
  public class InvokeMaterialPropertyTarget : InvokePropertyTarget<Material> { }

  [Serializable]
  public class InvokeObjectPropertyTarget : InvokePropertyTarget<UnityEngine.Object> { }
}
