using System;
using UnityEngine;

namespace ZaldeLix.Localization.ObjectModel
{
    /// <summary>
    /// Defines a local value entry that is used when deserializing JSON strings.
    /// </summary>
    [Serializable]
    public struct LocalizationEntry
    {
#pragma warning disable 649
        // Language / Culture code this entry belongs to.
        [SerializeField]
        string language;

        // Local value entry for the specific language code.
        [SerializeField]
        string value;
#pragma warning restore 649

        /// <summary>
        /// Language / Culture code this entry belongs to.
        /// </summary>
        public string Language
        {
            get { return language; }
        }

        /// <summary>
        /// Local value entry for the specific language code.
        /// </summary>
        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Chaining to this() zero-initializes the struct before its fields are assigned.
        /// </summary>
        public LocalizationEntry(string language, string value) : this()
        {
            this.language = language;
            this.value = value;
        }
    }
}
