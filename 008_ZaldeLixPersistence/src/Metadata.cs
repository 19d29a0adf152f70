using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Persistence
{
    [Serializable]
    [DefaultMember("Item")]
    public abstract class MetadataBase : ISerializationCallbackReceiver
    {
        /// <summary>
        ///     Lookup stores all of the key information of the metadata
        /// </summary>
        private Dictionary<string, Data> lookup;

        /// <summary>
        ///     Lookup stores all of the key information of the metadata
        /// </summary>
        public Dictionary<string, Data> Lookup
        {
            get
            {
                if (lookup == null) {
                    // Keys are case-insensitive, so "Level" and "level" refer to the same entry.
                    lookup = new Dictionary<string, Data>(StringComparer.OrdinalIgnoreCase);
                }

                return lookup;
            }
        }

        /// <summary>
        /// Storage is the backend storage manager to use
        /// </summary>
        protected abstract Storage Storage { get; }

        /// <summary>
        ///     Determines whether or not a Metadata keys exists
        /// </summary>
        public bool ContainsKey(string key)
        {
            return Lookup.ContainsKey(key);
        }

        /// <summary>
        ///     Returns true if this Metadata is a subset of the provided Metadata
        /// </summary>
        public bool IsSubSetOf(MetadataBase toCompare)
        {
            foreach (var kv in Lookup) {
                object storedValue;
                if (toCompare.TryGetValue(kv.Key, out storedValue)) {
                    // Get the value FRESH from the data, not from the GetValue function, since
                    // it might be a path that doesn't exist anymore
                    var normalizedValue = kv.Value.ToObject();

                    // If the values are strings compare them as such, then
                    // fall back to normal comparison
                    var stringValue = storedValue as string;
                    // Strings match regardless of case, for example "Red" matches "red"; every
                    // other type falls through to Equals.
                    if (stringValue != null) {
                        var otherString = normalizedValue as string;
                        if (otherString != null && string.Equals(stringValue, otherString, StringComparison.InvariantCultureIgnoreCase)) {
                            continue;
                        }
                    }

                    // Values rebuilt from JSON are new instances, so reference types without an
                    // Equals override never match here even when their fields are equal.
                    if (normalizedValue.Equals(storedValue)) {
                        continue;
                    }
                }

                // A key that is missing from toCompare, or whose value differs, makes this set not
                // a subset. An empty set is always a subset.
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Attempts to get the value stored for the key as a T type
        /// </summary>
        /// <typeparam name="T">The type of the expected value</typeparam>
        /// <param name="key">They key to lookup</param>
        /// <param name="value">The output value</param>
        /// <returns>True if the value was successfully retrieved and of type T</returns>
        public bool TryGetValue<T>(string key, out T value)
        {
            Data handle;
            if (Lookup.TryGetValue(key, out handle)) {
                try {
                    // Only InvalidCastException is caught, so other failures from ToObject, such
                    // as a format error during conversion, still reach the caller.
                    value = (T) handle.ToObject();
                    return true;
                } catch (InvalidCastException) { } //-V3108
            }

            value = default(T);
            return false;
        }

        /// <summary>
        ///     Attempts to get the object value stored for the key
        /// </summary>
        /// <param name="key">They key to lookup</param>
        /// <param name="value">The output value</param>
        /// <returns>true if the value can be retrieved</returns>
        public bool TryGetValue(string key, out object value)
        {
            Data handle;
            if (Lookup.TryGetValue(key, out handle)) {
                value = handle.ToObject();
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        ///     Gets the value stored for the key as type T
        /// </summary>
        /// <typeparam name="T">The type of the expected value</typeparam>
        /// <param name="key">They key to lookup</param>
        /// <returns>The stored object or null if the key doesn't contain the expected type</returns>
        public T GetValue<T>(string key)
        {
            // Without the key this casts null, which gives default(T) for reference types but
            // throws NullReferenceException for value types.
            return (T) GetValue(key);
        }

        /// <summary>
        ///     Gets the object value stored for the key
        /// </summary>
        /// <param name="key">They key to lookup</param>
        /// <returns>The stored object</returns>
        public object GetValue(string key)
        {
            Data handle;
            if (Lookup.TryGetValue(key, out handle)) {
                return handle.ToObject();
            }

            return null;
        }

        /// <summary>
        /// Determines whether a key exists in the metadata object
        /// </summary>
        /// <param name="key">The key to look for</param>
        /// <returns>True if the key exists or false if it does not</returns>
        public bool HasKey(string key)
        {
            // Unlike ContainsKey, a null key returns false here instead of throwing from the
            // dictionary.
            return key != null && Lookup.ContainsKey(key);
        }

        public void OnAfterDeserialize()
        {
            // Deserializing rebuilds the lookup from scratch out of Storage, so keys that exist
            // only in memory and were never saved are dropped.
            lookup = new Dictionary<string, Data>(StringComparer.OrdinalIgnoreCase);
            var keys = Storage.GetKeys();

            foreach( var key in keys) {
                if (!string.IsNullOrEmpty(key)) {
                    // A stored entry that fails to parse is skipped, so one bad key does not
                    // prevent the rest from loading.
                    try {
                        Lookup[key] = Data.FromString(Storage.GetString(key, null));
                    } catch (Exception) {
                        // Do nothing
                    }
                }
            }
        }



        public void OnBeforeSerialize()
        {
            // If nothing happened (lookup wasn't instanstiated and never used)
            // just return
            if (lookup == null) {
                // A lookup that was never touched leaves Storage exactly as it was loaded rather
                // than wiping it.
                return;
            }

            // Storage is cleared first so that keys removed from the lookup do not survive in the
            // backend after saving.
            Storage.DeleteAll();

            foreach( var key in Lookup.Keys) {
                Storage.SetString(key, Lookup[key].ToString());
            }
        }

        /// <summary>
        /// Gets a string representation of the all the data in the metadata stream
        /// </summary>
        /// <returns>A string representation of the metadata</returns>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("");
            
            foreach (var key in Lookup.Keys) {
                sb.AppendLine(string.Format(" {0}: {1}", key, Lookup[key].ToObject()));
            }

            return sb.ToString();
        }

        [Serializable]
        public struct Data
        {
            [SerializeField]
            public string type;

            [SerializeField]
            public string value;

            public Type Type
            {
                // The type name is resolved by Type.GetType first and then by the fallback lookup;
                // if both fail, Type is null and ToObject will throw.
                get { return Type.GetType(type) ?? Reflection.ReflectionUtility.GetType(type); }
            }


            public object ToObject()
            {
                // Primitives and strings are stored as plain text and parsed by ConvertValue;
                // every other type is stored as JSON.
                if (IsValueTypeOrPrimitive(Type)) {
                    return ConvertValue(value);
                }

                if (typeof(ScriptableObject).IsAssignableFrom(Type)) {
                    // ScriptableObjects have to be created through CreateInstance and then filled
                    // in place, because JsonUtility cannot construct them directly.
                    var scriptableObject = ScriptableObject.CreateInstance(Type);
                    JsonUtility.FromJsonOverwrite(value, scriptableObject);
                    return scriptableObject;
                } else {
                    return JsonUtility.FromJson(value, Type);
                }
            }

            public override string ToString()
            {
                return JsonUtility.ToJson(this);
            }

            public static Data FromString(string data)
            {
                return JsonUtility.FromJson<Data>(data);
            }

            private object ConvertValue(string stringValue)
            {
                switch (Type.GetTypeCode(Type)) {
                case TypeCode.Boolean:
                    // Convert.ToBoolean accepts only "True" or "False" in any casing; any other
                    // text throws FormatException.
                    return Convert.ToBoolean(stringValue);
                case TypeCode.String:
                    return stringValue;
                case TypeCode.Char:
                    return Convert.ToChar(stringValue);
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    // Every integer type up to 32 bits comes back as its own stored type.
                    return Convert.ChangeType(stringValue, Type);
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // 64-bit integers come back as their own stored type.
                    return Convert.ChangeType(stringValue, Type);
                case TypeCode.Single:
                    return Convert.ToSingle(stringValue);
                case TypeCode.Double:
                    return Convert.ToDouble(stringValue);
                case TypeCode.Decimal:
                    return Convert.ToDecimal(stringValue);
                case TypeCode.DateTime:
                    return Convert.ToDateTime(stringValue);
                default:
                    throw new InvalidCastException(string.Format("The value of type \"{0}\" cannot be deserialized", type));
                }
            }

            public static bool IsValueTypeOrPrimitive(Type type)
            {
                // Decimal and DateTime are not primitive, so they never reach ConvertValue and go
                // through JsonUtility instead.
                return type.IsPrimitive || type == typeof(string); //-V3097
            }
        }
    }



    [Serializable]
    public sealed class Metadata : MetadataBase
    {
        [SerializeField]
        SerializableStorage storage;
        protected override Storage Storage
        {
            get { return storage; }
        }

        public Metadata()
        {
            storage = new SerializableStorage();
        }
    }
}
