/*
 * Provides type queries that link CLR types to PlayScriptValueType tags, treating a tag as a bit
 * mask. The Type-based methods decide which CLR types can feed or receive a script value and which
 * tag matches a given type. The tag-based methods test masks with Contains and list the tags a
 * target accepts. Combine picks the common tag that PlayScriptValue's binary operators dispatch
 * on. Int to Float is the only widening these rules allow: a Float target accepts an Int source
 * and an Int/Float pair combines to Float, never the reverse.
 */
using System;
using UnityEngine;

namespace ZaldeLix.PlayScript
{
    public static class PlayScriptValueTypeUtility
    {
        /// <summary>
        /// True when a variable of type assignee can hold at least one of the six payload types.
        /// Broad types such as object, ValueType or IComparable qualify as well as the exact types.
        /// </summary>
        public static bool IsAssignableTo(Type assignee)
        {
            return assignee.IsAssignableFrom(typeof(bool)) ||
                assignee.IsAssignableFrom(typeof(int)) ||
                assignee.IsAssignableFrom(typeof(float)) ||
                assignee.IsAssignableFrom(typeof(Vector2)) ||
                assignee.IsAssignableFrom(typeof(Vector3)) ||
                assignee.IsAssignableFrom(typeof(Vector4));
        }
        /// <summary>
        /// True when a value of type assigner can be stored directly as one of the six payload
        /// types.
        /// </summary>
        public static bool IsAssignableFrom(Type assigner)
        {
            return typeof(bool).IsAssignableFrom(assigner) ||
                typeof(int).IsAssignableFrom(assigner) ||
                typeof(float).IsAssignableFrom(assigner) ||
                typeof(Vector2).IsAssignableFrom(assigner) ||
                typeof(Vector3).IsAssignableFrom(assigner) ||
                typeof(Vector4).IsAssignableFrom(assigner);
        }
        /// <summary>
        /// Maps a source CLR type to the tag its values would get, checking the vector types by
        /// identity first. A type that matches none of the six throws NotSupportedException.
        /// </summary>
        public static PlayScriptValueType GetAssigneeType(this Type assigner)
        {
            if (typeof(Vector2) == assigner)
                return PlayScriptValueType.Vector2;
            if (typeof(Vector3) == assigner)
                return PlayScriptValueType.Vector3;
            if (typeof(Vector4) == assigner)
                return PlayScriptValueType.Vector4;

            if (typeof(bool).IsAssignableFrom(assigner))
                return PlayScriptValueType.Bool;
            if (typeof(int).IsAssignableFrom(assigner))
                return PlayScriptValueType.Int;
            if (typeof(float).IsAssignableFrom(assigner))
                return PlayScriptValueType.Float;
            if (typeof(Vector2).IsAssignableFrom(assigner))
                return PlayScriptValueType.Vector2;
            if (typeof(Vector3).IsAssignableFrom(assigner))
                return PlayScriptValueType.Vector3;
            if (typeof(Vector4).IsAssignableFrom(assigner))
                return PlayScriptValueType.Vector4;

            throw new NotSupportedException(string.Format("Can not convert {0} to PlayScriptValueType", assigner));
        }

        /// <summary>
        /// Chooses the tag a script value needs in order to be stored into the target type. Vectors
        /// are matched exactly first, then Float is tried before Int and Int before Bool. A broad
        /// target such as object or IComparable therefore maps to Float. A target that accepts none
        /// of the six throws.
        /// </summary>
        public static PlayScriptValueType GetAssignerType(this Type assignee)
        {
            if (assignee == typeof(Vector4))
                return PlayScriptValueType.Vector4;
            if (assignee == typeof(Vector3))
                return PlayScriptValueType.Vector3;
            if (assignee == typeof(Vector2))
                return PlayScriptValueType.Vector2;
            if (assignee.IsAssignableFrom(typeof(float)))
                return PlayScriptValueType.Float;
            if (assignee.IsAssignableFrom(typeof(int)))
                return PlayScriptValueType.Int;
            if (assignee.IsAssignableFrom(typeof(bool)))
                return PlayScriptValueType.Bool;
            if (assignee.IsAssignableFrom(typeof(Vector4)))
                return PlayScriptValueType.Vector4;
            if (assignee.IsAssignableFrom(typeof(Vector3)))
                return PlayScriptValueType.Vector3;
            if (assignee.IsAssignableFrom(typeof(Vector2)))
                return PlayScriptValueType.Vector2;
            throw new NotSupportedException(string.Format("Can not convert {0} to PlayScriptValueType", assignee));
        }

        /// <summary>
        /// Returns the mask of source tags a target tag accepts. A Float target also takes Int,
        /// every other payload tag takes only itself, and any other input gets None.
        /// </summary>
        public static PlayScriptValueType GetAssignableTo(PlayScriptValueType assignee)
        {
            switch (assignee)
            {
                case PlayScriptValueType.Bool:
                    return
                        PlayScriptValueType.Bool;
                case PlayScriptValueType.Int:
                    return
                        PlayScriptValueType.Int;
                case PlayScriptValueType.Float:
                    return
                        PlayScriptValueType.Int |
                        PlayScriptValueType.Float;
                case PlayScriptValueType.Vector2:
                    return
                        PlayScriptValueType.Vector2;
                case PlayScriptValueType.Vector3:
                    return
                        PlayScriptValueType.Vector3;
                case PlayScriptValueType.Vector4:
                    return
                        PlayScriptValueType.Vector4;
            }
            return PlayScriptValueType.None;
        }

        /// <summary>
        /// True when the two masks share a bit, or when the target includes Float and the source
        /// includes Int. Float from Int is therefore allowed, but Int from Float is not.
        /// </summary>
        public static bool IsAssignableFrom(this PlayScriptValueType assignee, PlayScriptValueType assigner)
        {
            if ((assignee.Contains(assigner)))
                return true;

            return assignee.Contains(PlayScriptValueType.Float) && assigner.Contains(PlayScriptValueType.Int);
        }

        /// <summary>
        /// Any shared bit counts, so a mask of Int | Float contains Int, and also contains Int |
        /// Bool.
        /// </summary>
        public static bool Contains(this PlayScriptValueType mask, PlayScriptValueType value)
        {
            return (mask & value) != 0;
        }

        public static PlayScriptValueType Combine(PlayScriptValue a, PlayScriptValue b)
        {
            return Combine(a.Type, b.Type);
        }

        /// <summary>
        /// Equal tags combine to themselves, including Bool and the vectors. An Int with a Float
        /// combines to Float in either order. Every other pair gives None, which the operators
        /// treat as unsupported.
        /// </summary>
        public static PlayScriptValueType Combine(this PlayScriptValueType a, PlayScriptValueType b)
        {
            if (a == b)
                return a;
            if ((a.Contains(PlayScriptValueType.Float) && b.Contains(PlayScriptValueType.Int))
                || (a.Contains(PlayScriptValueType.Int) && b.Contains(PlayScriptValueType.Float)))
                return PlayScriptValueType.Float;
            return PlayScriptValueType.None;
        }

        public static bool IsScalar(this PlayScriptValue value)
        {
            return value.Type.IsScalar();
        }

        /// <summary>
        /// Tests only the Int and Float bits, so a combined mask holding either counts as scalar.
        /// </summary>
        public static bool IsScalar(this PlayScriptValueType type)
        {
            return type.Contains(PlayScriptValueType.Int) || type.Contains(PlayScriptValueType.Float);
        }

        public static bool IsVector(this PlayScriptValue value)
        {
            return value.Type.IsVector();
        }

        /// <summary>
        /// Any one of the three vector bits makes the type a vector.
        /// </summary>
        public static bool IsVector(this PlayScriptValueType type)
        {
            return type.Contains(PlayScriptValueType.Vector2) || type.Contains(PlayScriptValueType.Vector3) || type.Contains(PlayScriptValueType.Vector4);
        }
    }
}
