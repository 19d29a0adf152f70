using System;
using UnityEngine;

namespace ZaldeLix.Localization.ObjectModel
{
    /// <summary>
    /// Defines a local value that is used when deserializing JSON strings.
    /// </summary>
    [Serializable]
    public struct LocalizedValue
    {
#pragma warning disable 649
        // Name of the local value. Must be unique across all files / values
        [SerializeField]
        private string name;

        // Type of the local value when deserializing values.
        [SerializeField]
        private string type;

        // Category / Group the local value belongs to.
        [SerializeField]
        private string group;

        // Description of the local value.
        [SerializeField]
        private string description;

        // Collection of local value entries
        [SerializeField]
        private LocalizationEntry[] entries;
#pragma warning restore 649

        /// <summary>
        /// Name of the local value. Must be unique across all files / values
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Type of the local value when deserializing values.
        /// </summary>
        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Category / Group the local value belongs to.
        /// </summary>
        public string Group
        {
            get { return group; }
        }

        /// <summary>
        /// Description of the local value.
        /// </summary>
        public string Description
        {
            get { return description; }
        }

        /// <summary>
        /// Collection of local value entries
        /// </summary>
        public LocalizationEntry[] Entries
        {
            get { return entries; }
        }

        /// <summary>
        /// The struct is mainly filled by JsonUtility. This constructor exists for building
        /// instances in code.
        /// </summary>
        public LocalizedValue(string name, string type, string group, string description, LocalizationEntry[] entries) : this()
        {
            this.name = name;
            this.type = type;
            this.group = group;
            this.description = description;
            this.entries = entries;
        }
    }

    [Serializable]
    public struct LocalizedValues
    {
        /// <summary>
        /// JsonUtility needs a wrapper object, since it cannot deserialize a bare top-level array.
        /// The JSON must have the form {"values":[...]}.
        /// </summary>
        public LocalizedValue[] values;

        public LocalizedValues(LocalizedValue[] values)
        {
            this.values = values;
        }
    }
}
