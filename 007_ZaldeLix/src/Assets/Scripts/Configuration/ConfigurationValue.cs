using System;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// A configuration value may be 
    /// 1. unique
    /// 2. loaded from the active configuration during runtime
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [Serializable]
    public abstract class ConfigurationValue<T, U> where U : ConfigurationBackendValue<T>
    {
        /// <summary>
        /// These strings must match the serialized field names below, so renaming a field needs the
        /// matching constant changed too.
        /// </summary>
        public static readonly string CUSTOM_VALUE_PROPERTY_NAME = "customValue";

        public static readonly string USE_CUSTOM_VALUE_PROPERTY_NAME = "useCustomValue";

        public static readonly string STORAGE_PROPERTY_NAME = "storage";

        /// <summary>
        /// An external configuration value storage.
        /// This is in fact some configuration backend for all configuration variations of the database
        /// </summary>
        [SerializeField]
        protected U storage;

        /// <summary>
        /// A flag indicating whether to use the custom value or load it from the active configuration
        /// </summary>
        [SerializeField]
        protected bool useCustomValue;

        /// <summary>
        /// The custom value of this configuration entry
        /// </summary>
        [SerializeField]
        protected T customValue;

        /// <summary>
        /// This storage asset is shared by every entry that references it. Writes through it change
        /// the value for the active configuration everywhere.
        /// </summary>
        public U Storage
        { 
            get => storage; 
            set => storage = value;
        }

        public bool UseCustomValue
        { 
            get => useCustomValue; 
            set => useCustomValue = value;
        }

        public T CustomValue
        { 
            get => customValue; 
            set => customValue = value;
        }

        /// <summary>
        /// Gets the set value of this configuration value entry
        /// </summary>
        /// <returns></returns>
        public T GetValue()
        {
            // The custom value takes priority. Without it and without storage, the result is
            // default(T).
            if (useCustomValue)
            {
                return customValue;
            }
            else if (storage != null)
            {
                return storage.GetActiveValue();
            }
            return default;
        }

        /// <summary>
        /// Sets the value of this configuration value entry
        /// </summary>
        /// <returns></returns>
        public void SetValue(T value)
        {
            // When custom mode is on, only the custom value is written; otherwise the shared storage
            // is updated for the active configuration.
            if (useCustomValue)
            {
                customValue = value;
            }
            else if (storage != null)
            {
                storage.SetActiveValue(value);
            }
        }

        public bool IsStorageNull() => storage == null;
    }
}
