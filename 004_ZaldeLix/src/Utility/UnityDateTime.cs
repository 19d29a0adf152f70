/*
 * Wraps a DateTime in a string field so Unity can serialize it, converting through the property on
 * every read and write.
 */
namespace ZaldeLix.Utility
{
    using System;
    using UnityEngine;

    [Serializable]
    public struct UnityDateTime
    {
        /// <summary>
        /// The "s" format keeps seconds but drops fractions of a second and any time zone
        /// information.
        /// </summary>
        const string TIME_FORMAT = "s";

        [SerializeField]
        string value;

        public DateTime Date
        {
            get
            {
                // A null or unparsable stored value yields default(DateTime) rather than throwing.
                return DateTime.TryParse(value, out var date) ? date : default;
            }
            set
            {
                this.value = value.ToString(TIME_FORMAT);
            }
        }

        public UnityDateTime(DateTime date) : this()
        {
            Date = date;
        }

        public static implicit operator DateTime(UnityDateTime unityDateTime) { return unityDateTime.Date; }

        public static implicit operator UnityDateTime(DateTime dateTime) { return new UnityDateTime(dateTime); }

        public override string ToString()
        {
            return Date.ToString();
        }

        public string ToString(string format)
        {
            return Date.ToString(format);
        }
    }
}
