/*
 * Describes a language by display name, short code and Unity SystemLanguage value, and lets
 * languages be sorted, compared and validated. Sorting uses only the name, with null placed before
 * any instance. Equality needs all three values to match, so two entries with the same name but
 * different codes sort together yet are not equal. ErrorCheck passes a caller-supplied
 * StringBuilder through the shared ErrorCheckUtility checks, so several objects can report into
 * one builder.
 */
using System;
using System.Text;
using ZaldeLix.Utility;
using UnityEngine;

namespace ZaldeLix.Localization
{
    public class Language : IComparable<Language>, IEquatable<Language>, IErrorCheck
    {
        public string Name { get; private set; }
        public string Code { get; private set; }
        public SystemLanguage SystemLanguage { get; private set; }

        public Language(string name, string code, SystemLanguage systemLanguage)
        {
            Name = name;
            Code = code;
            SystemLanguage = systemLanguage;
        }

        /// <summary>
        /// Each check is given the builder returned by the previous one, and the caller receives
        /// whatever the last check returns, so callers should keep using the return value.
        /// </summary>
        public StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = ErrorCheckUtility.AddToBuilderNotNullOrEmpty(builder, Name, nameof(Name));
            builder = ErrorCheckUtility.AddToBuilderNotNullOrEmpty(builder, Code, nameof(Code));
            builder = ErrorCheckUtility.AddToBuilderEnum(builder, SystemLanguage);

            return builder;
        }

        public override string ToString()
        {
            return Name;
        }

        public int CompareTo(Language other)
        {
            return Compare(this, other);
        }

        /// <summary>
        /// The same reference, including two nulls, gives 0. A null sorts before any instance.
        /// Otherwise the names decide through the culture-sensitive string.CompareTo, so Code and
        /// SystemLanguage never affect order.
        /// </summary>
        private static int Compare(Language a, Language b)
        {
            if (ReferenceEquals(a, b))
            {
                return 0;   
            }

            if (a == null)
            {
                return -1;
            }

            if (b == null)
            {
                return 1;
            }

            return a.Name.CompareTo(b.Name);
        }

        public bool Equals(Language other)
        {
            return Equals(this, other);
        }
        
        private static bool Equals(Language a, Language b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            return a.Name == b.Name && a.Code == b.Code && a.SystemLanguage == b.SystemLanguage;
        }
    }
}
