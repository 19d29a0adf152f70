/*
 * Class attribute carrying an integer niceness and an Enabled flag, which stays false unless set
 * by name, e.g. Enabled = true.
 */
using System;

namespace ZaldeLix.Assets
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultNicenessAttribute : Attribute
    {
        public int Niceness { get; set; }
        public bool Enabled { get; set; }

        public DefaultNicenessAttribute(int niceness)
        {
            Niceness = niceness;
        }
    }
}
