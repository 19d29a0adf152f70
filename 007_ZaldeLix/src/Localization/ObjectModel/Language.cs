using System;
using UnityEngine;

namespace ZaldeLix.Localization.ObjectModel
{
    /// <summary>
    /// Defines a language that is used when deserializing JSON strings.
    /// </summary>
    [Serializable]
    public struct LocalizationLanguage
    {
#pragma warning disable 649
        // Name of the language that can be used for users.
        [SerializeField]
        private string name;

        // Culture code (See ISO 639-1 and/or ISO 3166-2) of the language.
        [SerializeField]
        private string code;

        // The system language (See SystemLanguage enumeration) this language is associated with.
        [SerializeField]
        private string systemLanguage;
#pragma warning restore 649

        /// <summary>
        /// Name of the language that can be used for users.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Culture code (See ISO 639-1 and/or ISO 3166-2) of the language.
        /// </summary>
        public string Code
        {
            get { return code; }
        }

        /// <summary>
        /// The system language (See SystemLanguage enumeration) this language is associated with.
        /// </summary>
        public string SystemLanguage
        {
            get { return systemLanguage; }
        }

        /// <summary>
        /// Calling this() first keeps the constructor valid for a struct before the fields are
        /// assigned.
        /// </summary>
        public LocalizationLanguage(string name, string code, string systemLanguage) : this()
        {
            this.name = name;
            this.code = code;
            this.systemLanguage = systemLanguage;
        }
    }

    [Serializable]
    public struct LocalizationLanguages
    {
        /// <summary>
        /// The field name "languages" has to match the JSON key, because JsonUtility maps public
        /// and serialized fields by name.
        /// </summary>
        public LocalizationLanguage[] languages;

        public LocalizationLanguages(LocalizationLanguage[] languages)
        {
            this.languages = languages;
        }
    }
}
