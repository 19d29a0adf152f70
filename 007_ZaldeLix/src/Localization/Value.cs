using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using System.Text;

namespace ZaldeLix.Localization
{
    /// <summary>
    /// Represents a local value that can be translated into multiple languages.
    /// </summary>
    public class Value : IComparable<Value>, IEquatable<Value>, IErrorCheck
    {
        private Dictionary<string, string> entries;

        /// <summary>
        /// Name of this value. Must be unique to each value.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Type of this value.
        /// </summary>
        public ValueType Type
        {
            get;
            private set;
        }

        /// <summary>
        /// Description of this value.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Group / Category of this value.
        /// </summary>
        public string Group
        {
            get;
            private set;
        }

        /// <summary>
        /// Construct a new value using another.
        /// </summary>
        /// <param name="original">Value to copy.</param>
        public Value(Value original)
            : this(original.Name, original.Type, original.Group, original.Description, new Dictionary<string, string>(original.entries))
        {
        }

        /// <summary>
        /// Construct a new value.
        /// </summary>
        /// <param name="name">Name of this value. Must be unique to each value.</param>
        /// <param name="type">Type of this value.</param>
        /// <param name="group">Group / Category of this value.</param>
        /// <param name="description">Description of this value.</param>
        /// <param name="entries">Translation made for different languages.</param>
        public Value(string name, ValueType type, string group, string description, Dictionary<string, string> entries)
        {
            this.Name = name;
            this.Type = type;
            this.Group = group;
            this.Description = description;
            this.entries = entries;
        }

        /// <summary>
        /// Get the translation value for a specific language.
        /// </summary>
        /// <param name="language">Language to get value for.</param>
        public string Get(Language language)
        {
            return Get(entries, language);
        }

        /// <summary>
        /// Get the translation value for a specific language code.
        /// </summary>
        /// <param name="code">Code of the language to get the value for.</param>
        public string Get(string code)
        {
            return Get(entries, code);
        }
        
        /// <summary>
        /// Get the translation value for a specific language.
        /// </summary>
        /// <param name="entries">Entries of the value.</param>
        /// <param name="language">Language to get value for.</param>
        private static string Get(Dictionary<string, string> entries, Language language)
        {
            return Get(entries, language.Code);
        }

        /// <summary>
        /// Get the translation value for a specific language code.
        /// </summary>
        /// <param name="entries">Entries of the value.</param>
        /// <param name="code">Code of the language to get the value for.</param>
        private static string Get(Dictionary<string, string> entries, string code)
        {
            string value;
            // Returns null when the value has no entries or no entry for the code.
            if (entries != null && entries.TryGetValue(code, out value))
            {
                return value;
            }
            return null;
        }

        public StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = builder.AddToBuilderNotNullOrEmpty(Name, "name");
            builder = builder.AddToBuilderEnum(Type);
            return builder;
        }

        /// <summary>
        /// Compare two values.
        /// </summary>
        /// <param name="a">First value.</param>
        /// <param name="b">Second value.</param>
        /// <returns>0 if equal, otherwise value from the string comparison of the names.</returns>
        private static int Compare(Value a, Value b)
        {
            // Null sorts before any non-null value. Two values with the same Name compare as 0
            // even if their other fields differ.
            if(ReferenceEquals(a, b))
            {
                return 0;
            }

            if (a == null)
            {
                return -1;
            }
            else if(b == null)
            {
                return 1;
            }

            // The comparison uses the culture-sensitive string.CompareTo, so the sort order can
            // depend on the current culture.
            return a.Name.CompareTo(b.Name);
        }

        /// <summary>
        /// Compares this value with another by name.
        /// </summary>
        public int CompareTo(Value other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// GetHashCode is not overridden, so this equality is not used by hash-based collections.
        /// </summary>
        public bool Equals(Value other)
        {
            return Equals(this, other);
        }

        /// <summary>
        /// Determines if two values are equal by comparing each property individually.
        /// </summary>
        private static bool Equals(Value a, Value b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            return
                a.Name == b.Name &&
                a.Type == b.Type &&
                a.Description == b.Description &&
                a.Group == b.Group &&
                Equals(a.entries, b.entries);
        }

        /// <summary>
        /// Determines if two lists are equal by comparing each property individually.
        /// </summary>
        private static bool Equals(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            // The count check catches extra keys. The loop below then compares only the codes of
            // the known languages.
            if (a.Count != b.Count)
            {
                return false;
            }

            // Equality depends on Locale.Languages and can trigger a languages load. With an empty
            // language list, any two dictionaries of the same size compare as equal.
            var languages = Locale.Languages;
            for (int i = 0; i < languages.Count; i++)
            {
                Language key = languages[i];
                if (Get(a, key) != Get(b, key))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
