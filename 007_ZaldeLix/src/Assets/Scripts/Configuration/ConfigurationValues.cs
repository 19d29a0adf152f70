/*
 * Provides concrete configuration entries for bool, int, float, double and string, each tied to
 * its matching backend value asset. Every entry can be built from a plain value and converted back
 * to one implicitly. The conversion back reads through GetValue, so it returns either the custom
 * value or the active configuration's stored value.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Configuration
{
    /// <summary>
    /// Bool configuration value
    /// </summary>
    [Serializable]
    public class ConfigurationBool : ConfigurationValue<bool, ConfigurationBackendBool>
    {
        /// <summary>
        /// Leaves storage unset; a storage asset has to be assigned before non-custom mode can
        /// return anything but default(bool).
        /// </summary>
        public ConfigurationBool(bool customValue, bool useCustomValue)
        {
            this.customValue = customValue;
            this.useCustomValue = useCustomValue;
        }

        /// <summary>
        /// ConfigurationBool b = true; creates an entry in custom mode holding true, so reading it
        /// returns true whatever the active configuration is.
        /// </summary>
        public static implicit operator ConfigurationBool(bool value) => new ConfigurationBool(value, true);

        /// <summary>
        /// Reading through this conversion calls GetValue; converting a null entry throws a
        /// NullReferenceException.
        /// </summary>
        public static implicit operator bool(ConfigurationBool configurationEntry) => configurationEntry.GetValue();
    }

    /// <summary>
    /// Int configuration value
    /// </summary>
    [Serializable]
    public class ConfigurationInt : ConfigurationValue<int, ConfigurationBackendInt>
    {
        /// <summary>
        /// Leaves storage unset, as with ConfigurationBool.
        /// </summary>
        public ConfigurationInt(int customValue, bool useCustomValue)
        {
            this.customValue = customValue;
            this.useCustomValue = useCustomValue;
        }

        /// <summary>
        /// ConfigurationInt i = 3; creates a custom-mode entry holding 3.
        /// </summary>
        public static implicit operator ConfigurationInt(int value) => new ConfigurationInt(value, true);

        /// <summary>
        /// Returns either the custom value or the active configuration's stored int, falling back
        /// to 0.
        /// </summary>
        public static implicit operator int(ConfigurationInt configurationEntry) => configurationEntry.GetValue();
    }

    /// <summary>
    /// Float configuration value
    /// </summary>
    [Serializable]
    public class ConfigurationFloat : ConfigurationValue<float, ConfigurationBackendFloat>
    {
        /// <summary>
        /// Leaves storage unset, as with ConfigurationBool.
        /// </summary>
        public ConfigurationFloat(float customValue, bool useCustomValue)
        {
            this.customValue = customValue;
            this.useCustomValue = useCustomValue;
        }

        /// <summary>
        /// The new entry is in custom mode, so the literal value is what GetValue returns.
        /// </summary>
        public static implicit operator ConfigurationFloat(float value) => new ConfigurationFloat(value, true);

        /// <summary>
        /// Falls back to 0f when neither a custom value nor a storage value is available.
        /// </summary>
        public static implicit operator float(ConfigurationFloat configurationEntry) => configurationEntry.GetValue();
    }

    /// <summary>
    /// Double configuration value
    /// </summary>
    [Serializable]
    public class ConfigurationDouble : ConfigurationValue<double, ConfigurationBackendDouble>
    {
        /// <summary>
        /// Leaves storage unset, as with ConfigurationBool.
        /// </summary>
        public ConfigurationDouble(double customValue, bool useCustomValue)
        {
            this.customValue = customValue;
            this.useCustomValue = useCustomValue;
        }

        /// <summary>
        /// The new entry is in custom mode, so the literal value is what GetValue returns.
        /// </summary>
        public static implicit operator ConfigurationDouble(double value) => new ConfigurationDouble(value, true);

        /// <summary>
        /// Falls back to 0.0 when neither a custom value nor a storage value is available.
        /// </summary>
        public static implicit operator double(ConfigurationDouble configurationEntry) => configurationEntry.GetValue();
    }

    /// <summary>
    /// String configuration value
    /// </summary>
    [Serializable]
    public class ConfigurationString : ConfigurationValue<string, ConfigurationBackendString>
    {
        /// <summary>
        /// Leaves storage unset, as with ConfigurationBool.
        /// </summary>
        public ConfigurationString(string customValue, bool useCustomValue)
        {
            this.customValue = customValue;
            this.useCustomValue = useCustomValue;
        }

        /// <summary>
        /// Assigning a null string still produces a non-null entry, whose custom value is null.
        /// </summary>
        public static implicit operator ConfigurationString(string value) => new ConfigurationString(value, true);

        /// <summary>
        /// Falls back to null when neither a custom value nor a storage value is available.
        /// </summary>
        public static implicit operator string(ConfigurationString configurationEntry) => configurationEntry.GetValue();
    }
}
