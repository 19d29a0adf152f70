/*
 * Keeps one typed value per configuration uid in a Unity asset. Values are read and written either
 * for an explicit uid or for the uid that ConfigurationManager reports as active. A new uid is
 * seeded from the value held for the default configuration. Because Unity does not serialize
 * dictionaries, the dictionary is flattened into two parallel lists before saving and rebuilt from
 * them after loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// This non-generic base lets callers add, delete and list values on any typed value asset
    /// without knowing T.
    /// </summary>
    public abstract class ConfigurationBackendValueScriptableObject : ScriptableObject, IConfigurationBackendValue
    {
        /// <summary>
        /// Remove the configuration value for given uid
        /// </summary>
        /// <param name="uid"></param>
        public abstract void DeleteValue(int uid);

        /// <summary>
        /// Adds a new configuration value for the specified uid
        /// </summary>
        /// <param name="uid"></param>
        public abstract void AddConfigurationValue(int uid);

        /// <summary>
        /// Gets all configuration uids
        /// </summary>
        /// <returns></returns>
        public abstract IList<int> GetConfigurationUids();

        /// <summary>
        /// Gets this type
        /// </summary>
        /// <returns></returns>
        public abstract string FetchType();
    }

    public abstract class ConfigurationBackendValue<T> : ConfigurationBackendValueScriptableObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Keyed by configuration uid, holding this asset's value for that configuration.
        /// </summary>
        protected Dictionary<int, T> configurationValues = new Dictionary<int, T>();

        /// <summary>
        /// A scratch field shared as the out target of TryGetValue in several methods; it carries
        /// no meaning between calls.
        /// </summary>
        private T value;

        private ConfigurationTypes type;

        public ConfigurationTypes Type
        {
            get
            {
                // ValueOf returns null for an unsupported T, so in that case the lookup is
                // repeated on every access.
                if (type == null)
                {
                    type = ConfigurationTypes.ValueOf(typeof(T));
                }
                return type;
            }
        }

        /// <summary>
        /// These two lists are the serialized form of configurationValues; index i of keys pairs
        /// with index i of Values.
        /// </summary>
        [SerializeField]
        private List<int> keys = new List<int>();
        [SerializeField]
        private List<T> Values = new List<T>();

        public ReadOnlyDictionary<int, T> ConfigurationValues => new ReadOnlyDictionary<int, T>(configurationValues);

        public T GetValue(int uid)
        {
            if(!configurationValues.TryGetValue(uid, out value))
            {
                value = default;
            }
            return value;
        }

        public T GetActiveValue()
        {
            // Returns default(T) when there is no manager or when the active uid has no stored
            // value.
            if (ConfigurationManager.Instance == null || !configurationValues.TryGetValue(ConfigurationManager.Instance.GetActiveConfigurationUid(), out value))
            {
                value = default;
            }
            return value;
        }

        public void SetActiveValue(T value)
        {
            // Without a manager instance the call does nothing.
            if (ConfigurationManager.Instance)
            {
                SetValue(ConfigurationManager.Instance.GetActiveConfigurationUid(), value);
            }
        }

        public void SetValue(int uid, T value)
        {
            configurationValues[uid] = value;
        }

        public override void DeleteValue(int uid)
        {
            configurationValues.Remove(uid);
        }

        public override void AddConfigurationValue(int uid)
        {
            // Copies the default configuration's value: if the default holds 5, the new uid also
            // gets 5, and if the default holds no value it gets default(T).
            if (!configurationValues.TryGetValue(ConfigurationManager.Instance.GetDefaultConfigurationUid(), out value))
            {
                value = default;
            }
            SetValue(uid, value);
        }

        public override IList<int> GetConfigurationUids()
        {
            // Returns a read-only copy of the keys, so later changes to the dictionary do not show
            // through it.
            return new List<int>(ConfigurationValues.Keys).AsReadOnly();
        }

        /// <summary>
        /// Serialize dictionary
        /// </summary>
        public void OnBeforeSerialize()
        {
            // Both lists are cleared first so each save writes exactly the current dictionary
            // contents.
            keys.Clear();
            Values.Clear();
            foreach (var pair in configurationValues)
            {
                keys.Add(pair.Key);
                Values.Add(pair.Value);
            }
        }

        /// <summary>
        /// Deserialize dictionary
        /// </summary>
        public void OnAfterDeserialize()
        {
            configurationValues = new Dictionary<int, T>();
            // Pairs entries only up to the shorter list's length, so extra keys or values are
            // dropped; Dictionary.Add throws if a key appears twice.
            for (int i = 0; i != Math.Min(keys.Count, Values.Count); i++)
                configurationValues.Add(keys[i], Values[i]);
        }

        public override string FetchType() => Type.Name;
    }
}
