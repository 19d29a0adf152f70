/*
 * Marks a single method as a cheat, with an optional category and display name that both default
 * to empty strings.
 */
using System;

namespace ZaldeLix.Cheats
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class CheatAttribute : Attribute
    {
        public string Category { get; set; } = "";
        public string Name { get; set; } = "";
    }
}
