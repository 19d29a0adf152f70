/*
 * Inspector property attribute naming a controlling member by string, with an integer target, a
 * reversed flag and a hide flag. Constructors without a target store -1, and IConvertible targets
 * go through Convert.ToInt32. No constructor sets hide, so it stays false unless assigned as a
 * named argument.
 */
using UnityEngine;
using System;

namespace ZaldeLix.Utility
{
    public class OptionalAttribute : PropertyAttribute
    {
        public string boolean;
        public int targetInt;
        public bool reversed;
        public bool hide;

        public OptionalAttribute(
            string boolean) : this(boolean, -1, false) { }

        public OptionalAttribute(
            string boolean,
            bool reversed) : this(boolean, -1, reversed) { }

        public OptionalAttribute(
            string boolean,
            int targetInt) : this(boolean, targetInt, false) { }

        public OptionalAttribute(
            string boolean,
            IConvertible targetInt) : this(boolean, Convert.ToInt32(targetInt)) { }

        public OptionalAttribute(
            string boolean,
            IConvertible targetInt,
            bool reversed) : this(boolean, Convert.ToInt32(targetInt), reversed) { }

        public OptionalAttribute(
            string boolean,
            int targetInt,
            bool reversed)
        {
            this.boolean = boolean;
            this.targetInt = targetInt;
            this.reversed = reversed;
        }
    }
}
