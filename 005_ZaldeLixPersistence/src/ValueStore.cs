/*
 * Wraps one named value of type T stored in a Storage and keeps the current in-memory value apart
 * from the last saved one, so changes can be compared and then committed or discarded. The
 * constructor loads the saved value or falls back to the default, and both fields start from it.
 * Setting Value raises change events only when the comparer sees a difference. Save writes the
 * value, calls storage.Save and raises saved events. The storage format follows the runtime type:
 * bool, int and float use the typed accessors, enums and strings plain text, and other types
 * JsonUtility JSON.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Utility;
using ZaldeLix.Reflection;
using Object = UnityEngine.Object;

namespace ZaldeLix.Persistence
{
    public sealed class ValueStore<T> : IValueStore
    {
        readonly EqualityComparer<T> equalityComparer;
        /// <summary>
        /// When false, Save deletes the key instead of storing a value equal to the default;
        /// loading then falls back to the same default.
        /// </summary>
        private readonly bool writeDefaults = true;
        
        private readonly string name;
        private readonly Storage storage;

        /// <summary>
        /// Holds the last value loaded or saved; DiffersFromSavedValue and ResetToSavedValue use
        /// it.
        /// </summary>
        T cachedSavedValue;
        T value;

        public override string ToString()
        {
            return $"[{name}] [Value: {Value}] [Default: {DefaultValue}]";
        }

        public ValueStore(string name, Storage storage) : this(name, default(T), storage, EqualityComparer<T>.Default) { }
        public ValueStore(string name, T defaultValue, Storage storage) : this(name, defaultValue, storage, EqualityComparer<T>.Default) { }
        public ValueStore(string name, T defaultValue, Storage storage, bool writeDefaults) : this(name, defaultValue, storage, EqualityComparer<T>.Default)
        {
            this.writeDefaults = writeDefaults;
        }
        
        /// <summary>
        /// DefaultValue must be assigned before ValueFromStorage runs because it is the fallback
        /// when nothing valid is stored.
        /// </summary>
        public ValueStore(string name, T defaultValue, Storage storage, EqualityComparer<T> equalityComparer)
        {
            this.storage = storage;
            this.name = name;
            this.DefaultValue = defaultValue;
            this.equalityComparer = equalityComparer;

            value = ValueFromStorage();
            cachedSavedValue = value;
        }

        public T Value
        {
            get { return value; }
            set
            {
                // Assigning an equal value returns early, so no events fire.
                if (equalityComparer.Equals(value, this.value))
                {
                    return;
                }

                this.value = value;
                // The typed change event fires before the general one.
                onValueChanged.Invoke(value);
                onValueChangedOrSaved.Invoke();
            }
        }

        public T DefaultValue { get; private set; }
        
        public bool DiffersFromDefaultValue
        {
            get { return !equalityComparer.Equals(Value, DefaultValue); }
        }

        public bool DiffersFromSavedValue
        {
            get { return !equalityComparer.Equals(Value, cachedSavedValue); }
        }

        ZaldeLix.Utility.SafeAction onValueChangedOrSaved = new ZaldeLix.Utility.SafeAction();
        ZaldeLix.Utility.SafeAction<T> onValueChanged = new ZaldeLix.Utility.SafeAction<T>();
        ZaldeLix.Utility.SafeAction<T> onValueSaved = new ZaldeLix.Utility.SafeAction<T>();
        public event Action OnValueChangedOrSaved
        {
            add { onValueChangedOrSaved += value; }
            remove { onValueChangedOrSaved -= value; }
        }

        public event Action<T> OnValueChanged
        {
            add { onValueChanged += value; }
            remove { onValueChanged -= value; }
        }

        public event Action<T> OnValueSaved
        {
            add { onValueSaved += value; }
            remove { onValueSaved -= value; }
        }

        public void ResetToDefaultValue(bool save = false)
        {
            // Goes through the Value setter, so events fire only if the value actually changes;
            // storage is written only when save is true.
            Value = DefaultValue;
            if (save)
            {
                Save();
            }
        }

        public void ResetToSavedValue()
        {
            // Only restores the in-memory value; storage is not read again.
            Value = cachedSavedValue;
        }

        public void Save()
        {
            if (!writeDefaults && !DiffersFromDefaultValue)
            {
                storage.TryDeleteKey(name);
            }
            else
            {
                SaveValue(Value);
            }

            // storage.Save runs on both branches, after either the delete or the write.
            storage.Save();
            cachedSavedValue = Value;
            // Saved events fire on every Save, even when the value did not change.
            onValueSaved.Invoke(Value);
            onValueChangedOrSaved.Invoke();
        }


        public object GetValueAsObject()
        {
            return Value;
        }


        public bool SetValueAsObject(object value)
        {
            try
            {
                // A wrong type throws InvalidCastException and a null for a value-type T throws
                // NullReferenceException; both are caught and give false.
                Value = (T) value;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Type GetTypeOfValue()
        {
            return typeof(T);
        }

        public string GetValueAsString()
        {
            // A null value gives an empty string.
            return value?.ToString() ?? string.Empty;
        }

        public static implicit operator T(ValueStore<T> instance)
        {
            // Returns the current value, which may differ from the saved one.
            return instance.Value;
        }

        public bool TryGetSavedValue(out T result)
        {
            bool success = false;
            result = default(T);
            // Tests the runtime type of Value; when called from the constructor Value is still
            // default(T), which for bool, int, float and enum types already has that type.
            if (Value is bool)
            {
                success = storage.TryGetBool(name, out bool boolResult);
                result = ReflectionUtility.SpecializeTypeUnsafe<bool, T>(boolResult);
            }
            else if (Value is int)
            {
                success = storage.TryGetInt(name, out int intResult);
                result = ReflectionUtility.SpecializeTypeUnsafe<int, T>(intResult);
            }
            else if (Value is float)
            {
                success = storage.TryGetFloat(name, out float floatResult);
                result = ReflectionUtility.SpecializeTypeUnsafe<float, T>(floatResult);
            }
            else if (Value is Enum)
            {
                if (storage.TryGetString(name, out string enumStringResult))
                {
                    try
                    {
                        // Enum.Parse accepts a member name or a numeric string; on failure result
                        // stays default and false is returned.
                        result = (T) Enum.Parse(typeof(T), enumStringResult);
                        success = true;
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            else if (typeof(T) == typeof(string))
            {
                success = storage.TryGetString(name, out string stringResult);
                result = (T) (object) stringResult;
            }
            else
            {
                if (storage.TryGetString(name, out string jsonResult))
                {
                    try
                    {
                        result = UnityEngine.JsonUtility.FromJson<T>(jsonResult);
                        // Returns at once on success; a parse error falls through to return false
                        // with result at default.
                        return true;
                    }
                    catch(Exception)
                    {
                        
                    }

                }
            }

            return success;
        }

        void SaveValue(T value)
        {
            if (value is bool)
            {
                storage.SetBool(name, ReflectionUtility.SpecializeTypeUnsafe<T, bool>(value));
            }
            else if (value is int)
            {
                storage.SetInt(name, ReflectionUtility.SpecializeTypeUnsafe<T, int>(value));
            }
            else if (value is float)
            {
                // The float is truncated toward zero at two decimals before writing: 0.876 becomes
                // 87.6, then 87, then 0.87, and -0.876 becomes -0.87.
                storage.SetFloat(name, (int)(ReflectionUtility.SpecializeTypeUnsafe<T, float>(value) * 100f) / 100f);
            }
            else if (value is string || value is Enum)
            {
                // Convert.ToString writes an enum as its member name, which Enum.Parse reads back.
                storage.SetString(name, Convert.ToString(value));
            }
            else
            {
                storage.SetString(name, UnityEngine.JsonUtility.ToJson(value));
            }

            // Keeps the untruncated value, so DiffersFromSavedValue compares against what was set
            // rather than the stored text.
            cachedSavedValue = value;
        }

        T ValueFromStorage()
        {
            // A missing key or a value that fails to parse both fall back to DefaultValue.
            if (!TryGetSavedValue(out T result)){
                result = DefaultValue;
            }
            
            return result;
        }
    }
}
