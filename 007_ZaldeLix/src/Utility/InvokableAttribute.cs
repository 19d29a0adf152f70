/*
 * Marks public instance methods, properties and fields with an invokable name, and answers
 * reflection queries about those members. Lookups run lazily and read custom attributes, inherited
 * ones included. They keep only the matching derived attribute kind, and only when it has a
 * non-empty name. Variable queries can also filter by a requested value type and a read/write
 * access mask. Properties are yielded before fields, so when a property and a field share a name,
 * the first-match lookups resolve it to the property. A name that matches nothing throws
 * InvokableNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ZaldeLix.Reflection;
using UnityEngine;

namespace ZaldeLix.Utility {
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
  public abstract class InvokableAttribute : Attribute {
    /// <summary>
    /// Identifies the member to callers independently of its C# name; attributes with a null or
    /// empty name are skipped by every query in this class.
    /// </summary>
    public string Name { get; private set; }
    public string Description { get; private set; }

    public InvokableAttribute(string name, string description = null) {
      Name = name;
      Description = description;
    }

    /// <summary>
    /// Searches only public instance methods, inherited ones included.
    /// </summary>
    protected static MethodInfo[] GetMethods(Type type) {
      return type.GetMethods(
          BindingFlags.InvokeMethod
        | BindingFlags.Public
        | BindingFlags.Instance);
    }

    /// <summary>
    /// Pairs each method with its named InvokableMethodAttribute; attributes of any other kind are
    /// passed over.
    /// </summary>
    public static IEnumerable<KeyValuePair<MethodInfo, InvokableMethodAttribute>
    > GetMethodAttributes(Type type) {
      foreach (var method in GetMethods(type)) {
        foreach (var attribute in method.GetCustomAttributes(typeof(InvokableAttribute), true)) {
          if (!(attribute is InvokableMethodAttribute methodAttribute)) {
            continue;
          }

          if (string.IsNullOrEmpty(methodAttribute.Name)) {
            continue;
          }

          yield return new KeyValuePair<MethodInfo, InvokableMethodAttribute>(
            method,
            methodAttribute);
        }
      }
    }

    /// <summary>
    /// Uses the same filter as GetMethodAttributes but yields only the attributes.
    /// </summary>
    public static IEnumerable<InvokableMethodAttribute
    > GetInvokableMethods(Type type) {
      foreach (var method in GetMethods(type)) {
        var attributes = method.GetCustomAttributes(typeof(InvokableMethodAttribute), true);

        foreach (var attribute in attributes) {
          if (!(attribute is InvokableMethodAttribute methodAttribute)) {
            continue;
          }

          if (string.IsNullOrEmpty(methodAttribute.Name)) {
            continue;
          }

          yield return methodAttribute;
        }
      }
    }

    protected static PropertyInfo[] GetProperties(Type type) {
      return type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
    }

    protected static FieldInfo[] GetFields(Type type) {
      return type.GetFields(BindingFlags.Instance | BindingFlags.Public);
    }

    /// <summary>
    /// Result record for variable queries: the property or field, its attribute, and the member's
    /// declared type.
    /// </summary>
    public struct VariableInfo {
      public MemberInfo MemberInfo { get; private set; }
      public InvokableVariableAttribute Attribute { get; private set; }
      public Type VariableType { get; private set; }

      public VariableInfo(
        MemberInfo memberInfo,
        InvokableVariableAttribute attribute,
        Type variableType) {
        MemberInfo = memberInfo;
        Attribute = attribute;
        VariableType = variableType;
      }
    }

    /// <summary>
    /// Yields matching properties first, then fields, carrying each member's declared type along.
    /// </summary>
    public static IEnumerable<VariableInfo> GetVariableAttributes(
      Type type,
      Type variableType = null,
      VariableAccess accessMask = VariableAccess.None) {
      foreach (var property in GetProperties(type, variableType, accessMask)) {
        yield return new VariableInfo(property.Key, property.Value, property.Key.PropertyType);
      }

      foreach (var field in GetFields(type, variableType, accessMask)) {
        yield return new VariableInfo(field.Key, field.Value, field.Key.FieldType);
      }
    }

    /// <summary>
    /// Checks run in order: the requested value type, the mask's read and write needs against the
    /// getter and setter, then each attribute's name, flags and declared access.
    /// </summary>
    public static IEnumerable<KeyValuePair<PropertyInfo, InvokableVariableAttribute>> GetProperties(
      Type type,
      Type variableType = null,
      VariableAccess accessMask = VariableAccess.None) {
      foreach (var property in GetProperties(type)) {
        if (variableType != null && !IsTypeValid(property.PropertyType, variableType, accessMask)) {
          continue;
        }

        if (accessMask.CanRead() && !property.CanRead) {
          continue;
        }

        if (accessMask.CanWrite() && !property.CanWrite) {
          continue;
        }

        var attributes = property.GetCustomAttributes(typeof(InvokableAttribute), true);

        foreach (var attribute in attributes) {
          if (!(attribute is InvokableVariableAttribute variableAttribute)) {
            continue;
          }

          if (!IsValid(variableAttribute)) {
            continue;
          }

          // Every flag in the mask must also be in the attribute's Access; a mask asking for read
          // and write rejects an attribute that grants only read.
          if ((variableAttribute.Access & accessMask) != accessMask) {
            continue;
          }

          // Tests the attribute's own declared access, so a property declared writable but lacking
          // a setter is dropped even when the mask does not ask for writing.
          if (!CanAccess(property, variableAttribute.Access)) {
            continue;
          }

          yield return new KeyValuePair<PropertyInfo, InvokableVariableAttribute>(property,
              variableAttribute);
        }
      }
    }

    /// <summary>
    /// Fields go through the same type, name and flag checks, but there is no getter or setter to
    /// check.
    /// </summary>
    public static IEnumerable<KeyValuePair<FieldInfo, InvokableVariableAttribute>> GetFields(
      Type type,
      Type variableType = null,
      VariableAccess accessMask = VariableAccess.None) {
      foreach (var field in GetFields(type)) {
        if (variableType != null && !IsTypeValid(field.FieldType, variableType, accessMask)) {
          continue;
        }

        var attributes = field.GetCustomAttributes(typeof(InvokableAttribute), true);

        foreach (var attribute in attributes) {
          if (!(attribute is InvokableVariableAttribute variableAttribute)) {
            continue;
          }

          if (!IsValid(variableAttribute)) {
            continue;
          }

          if ((variableAttribute.Access & accessMask) != accessMask) {
            continue;
          }

          yield return new KeyValuePair<FieldInfo, InvokableVariableAttribute>(field, variableAttribute);
        }
      }
    }

    /// <summary>
    /// Reading needs the member's value to fit the requested type, and writing needs the requested
    /// type to fit the member. Example: requesting typeof(Enum) with write access on a field of
    /// some enum type fails IsAssignableFrom, because Enum cannot be assigned to that enum type,
    /// and then passes through IsEnumMatch. With read access the same field passes, because every
    /// enum is assignable to Enum.
    /// </summary>
    private static bool IsTypeValid(Type type, Type typeToMatch, VariableAccess accessMask) {
      return (!accessMask.CanRead() || typeToMatch.IsAssignableFrom(type) || CanImplicitlyConvert(type, typeToMatch)) &&
        (!accessMask.CanWrite() || type.IsAssignableFrom(typeToMatch) || CanImplicitlyConvert(typeToMatch, type) ||
        IsEnumMatch(type, typeToMatch));
    }

    private static bool IsEnumMatch(Type type, Type typeToMatch) {
      return typeToMatch == typeof(Enum) && type.IsEnum;
    }

    private static bool CanImplicitlyConvert(Type originType, Type destinationType) {
      return Conversion.CanConvert(originType, destinationType);
    }

    private static bool CanAccess(PropertyInfo property, VariableAccess accessMask) {
      return (!accessMask.CanRead() || property.CanRead) && (!accessMask.CanWrite() || property.CanWrite);
    }

    /// <summary>
    /// Because this method is an iterator, the null check runs on the first enumeration, not when
    /// the method is called.
    /// </summary>
    public static IEnumerable<InvokableVariableAttribute> GetInvokables(Type type, Type variableType = null,
    VariableAccess accessMask = VariableAccess.None) {
      if (type == null) {
        throw new ArgumentException("Type may not be null", "type");
      }

      foreach (var attribute in GetVariableAttributes(type, variableType, accessMask)) {
        yield return attribute.Attribute;
      }
    }

    /// <summary>
    /// Returns the first attribute with a matching name, searching properties then fields with no
    /// type or access filter.
    /// </summary>
    public static InvokableVariableAttribute GetInvokable(Type type, string invokable) {
      foreach (var variableAttribute in GetInvokables(type)) {
        if (variableAttribute.Name == invokable) {
          return variableAttribute;
        }
      }

      throw new InvokableNotFoundException(invokable, type);
    }

    /// <summary>
    /// Throws unless the attribute's Access holds every flag in access; a name that matches nothing
    /// throws from GetInvokable before that.
    /// </summary>
    public static void AssertAccess(Type type, string invokable, VariableAccess access) {
      if ((GetInvokable(type, invokable).Access & access) != access) {
        throw new InvokableVariableAccessException(type, invokable, access);
      }
    }

    /// <summary>
    /// Maps an invokable name to the C# name of the property or field that carries it; since this
    /// is not an iterator, its argument checks throw at call time.
    /// </summary>
    public static string GetPropertyName(Type type, string invokable) {
      if (type == null) {
        throw new ArgumentException("Type may not be null", "type");
      }

      if (string.IsNullOrEmpty(invokable)) {
        throw new ArgumentException("Invokable may not be empty", "invokable");
      }

      foreach (var attribute in GetVariableAttributes(type)) {
        if (attribute.Attribute.Name == invokable) {
          return attribute.MemberInfo.Name;
        }
      }

      throw new InvokableNotFoundException(invokable, type);
    }

    /// <summary>
    /// Returns the declared type of the named member, whatever that type is; the enum property
    /// target uses it to find the concrete enum.
    /// </summary>
    public static Type GetEnumType(Type type, string invokable) {
      if (type == null) {
        throw new ArgumentException("Type may not be null", "type");
      }

      if (string.IsNullOrEmpty(invokable)) {
        throw new ArgumentException("Invokable may not be empty", "invokable");
      }

      foreach (var attribute in GetVariableAttributes(type)) {
        if (attribute.Attribute.Name == invokable) {
          return attribute.VariableType;
        }
      }

      throw new InvokableNotFoundException(invokable, type);
    }

    public static bool IsValid(InvokableAttribute attribute) {
      return attribute != null && !string.IsNullOrEmpty(attribute.Name);
    }

    /// <summary>
    /// Returns on the first yielded item, so the lazy queries stop after one hit; variables are
    /// checked before methods.
    /// </summary>
    public static bool HasInvokables(Type type) {
      var fields = GetVariableAttributes(type);

      foreach (var field in fields) {
        return true;
      }

      var methods = GetMethodAttributes(type);

      foreach (var method in methods) {
        return true;
      }

      return false;
    }
  }
}
