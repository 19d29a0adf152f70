/*
 * Attribute that carries one PlayScriptValueType, exposed read-only through Type; it has no
 * behavior of its own.
 */
using System;

namespace ZaldeLix.PlayScript.Process {
    public class AssignableToAttribute : Attribute {
        public PlayScriptValueType Type { get; private set; }
        public AssignableToAttribute(PlayScriptValueType type) {
            Type = type;
        }
    }
}
