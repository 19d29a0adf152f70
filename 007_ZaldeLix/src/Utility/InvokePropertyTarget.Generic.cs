/*
 * Gives typed get and set access, through reflection, to a named property on a target object,
 * building on InvokeTarget's target and invokable fields. Each call runs AssertState, then has
 * InvokableAttribute check that the property allows reading or writing, before it touches the
 * value. Property names come from InvokableAttribute.GetPropertyName, and the static map is handed
 * to the base's GetNameCached. Each non-generic subclass fixes T to one type.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Reflection;

namespace ZaldeLix.Utility
{
    [Serializable]
    public class InvokePropertyTarget<T> : InvokeTarget
    {
        /// <summary>
        /// A static field in a generic class exists once per closed type, so each T gets its own
        /// map from target type to invokable name to property name.
        /// </summary>
        private static readonly Dictionary<Type, Dictionary<string, string>> TYPE_TO_INVOKABLE_MAP =
            new Dictionary<Type, Dictionary<string, string>>();

        public T Get()
        {
            AssertState();
            InvokableAttribute.AssertAccess(target.GetType(), invokable, VariableAccess.Read);
            return ReflectionUtility.GetValue<T>(target, GetName());
        }

        public void Set(T value)
        {
            AssertState();
            InvokableAttribute.AssertAccess(target.GetType(), invokable, VariableAccess.Write);
            SetInternal(value);
        }

        /// <summary>
        /// Virtual, so a subclass can change how the value is written; it runs only after the
        /// write-access check in Set has passed.
        /// </summary>
        protected virtual void SetInternal(T value)
        {
            ReflectionUtility.SetValue<T>(target, GetName(), value);
        }

        protected override string GetNameCached(Type type, string invokable)
        {
            return GetNameCached(type, invokable, TYPE_TO_INVOKABLE_MAP);
        }

        protected override string GetNameInternal(Type type, string invokable)
        {
            return InvokableAttribute.GetPropertyName(type, invokable);
        }
    }

    [Serializable]
    public class InvokeQuaternionPropertyTarget : InvokePropertyTarget<UnityEngine.Quaternion>
    {
    }

    [Serializable]
    public class InvokeRectPropertyTarget : InvokePropertyTarget<UnityEngine.Rect>
    {
    }

    [Serializable]
    public class InvokeStringPropertyTarget : InvokePropertyTarget<string>
    {
    }

    [Serializable]
    public class InvokeTexturePropertyTarget : InvokePropertyTarget<UnityEngine.Texture>
    {
    }

    [Serializable]
    public class InvokeVector2PropertyTarget : InvokePropertyTarget<UnityEngine.Vector2>
    {
    }

    [Serializable]
    public class InvokeVector3PropertyTarget : InvokePropertyTarget<UnityEngine.Vector3>
    {
    }

    [Serializable]
    public class InvokeVector4PropertyTarget : InvokePropertyTarget<UnityEngine.Vector4>
    {
    }
}
