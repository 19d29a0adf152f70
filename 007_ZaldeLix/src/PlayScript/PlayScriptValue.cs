/*
 * Holds one dynamically typed script value in a single struct: a bool, int, float or Unity
 * Vector2/3/4. The payload fields share the same bytes, and a separate tag records which one is
 * live. Typed getters check the tag before reading, so overlapping bits are never reinterpreted,
 * and they throw PlayScriptValueInvalidCastException on a mismatch. The static operator methods
 * ask PlayScriptValueTypeUtility.Combine for a common operand type, switch on it and wrap the
 * result in a new value. Mixing Int and Float promotes to Float, and unsupported pairs throw
 * PlayScriptValueInvalidOperationException. Only the constructors assign fields, so a value never
 * changes after it is built.
 */
using System;
using UnityEngine;
using System.Runtime.InteropServices;

namespace ZaldeLix.PlayScript
{
    /// <summary>
    /// Explicit layout puts all six payload fields at offset 0, so writing one overwrites the
    /// others. The largest, Vector4, is four floats (16 bytes), so the tag at offset 16 sits just
    /// past every payload.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PlayScriptValue
    {
        [FieldOffset(0)]
        bool booleanValue;

        [FieldOffset(0)]
        int int32Value;

        [FieldOffset(0)]
        float singleValue;

        [FieldOffset(0)]
        Vector2 vector2Value;

        [FieldOffset(0)]
        Vector3 vector3Value;

        [FieldOffset(0)]
        Vector4 vector4Value;

        /// <summary>
        /// Names the live payload field; every getter and operator reads it before touching the
        /// payload bytes.
        /// </summary>
        [FieldOffset(16)]
        PlayScriptValueType type;

        /// <summary>
        /// Boxes the live payload as its own CLR type, so an Int tag yields a boxed int. A tag
        /// outside the six payload types throws, with None as the requested type.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Type)
                {
                    case PlayScriptValueType.Bool:
                        return booleanValue;
                    case PlayScriptValueType.Int:
                        return int32Value;
                    case PlayScriptValueType.Float:
                        return singleValue;
                    case PlayScriptValueType.Vector2:
                        return vector2Value;
                    case PlayScriptValueType.Vector3:
                        return vector3Value;
                    case PlayScriptValueType.Vector4:
                        return vector4Value;
                }

                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.None);
            }
        }

        public Vector2 Vector2Value
        {
            get
            {
                if (Type == PlayScriptValueType.Vector2)
                    return vector2Value;

                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Vector2);
            }
        }

        public Vector3 Vector3Value
        {
            get
            {
                if (Type == PlayScriptValueType.Vector3)
                    return vector3Value;

                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Vector3);
            }
        }

        public Vector4 Vector4Value
        {
            get
            {
                if (Type == PlayScriptValueType.Vector4)
                    return vector4Value;

                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Vector4);
            }
        }

        public bool BooleanValue
        {
            get
            {
                if (Type == PlayScriptValueType.Bool)
                    return booleanValue;

                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Bool);
            }
        }

        /// <summary>
        /// Lenient int read: Int passes through and Float truncates toward zero, so 2.7f gives 2
        /// and -2.7f gives -2. Any other tag throws. IntegerDivide relies on this conversion.
        /// </summary>
        public int GetCastInt32Value()
        {
            switch (Type)
            {
                case PlayScriptValueType.Int:
                    return int32Value;
                case PlayScriptValueType.Float:
                    return (int)singleValue;
            }
            throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Int);
        }

        /// <summary>
        /// Strict int read: unlike GetCastInt32Value, a Float tag throws here instead of
        /// truncating.
        /// </summary>
        public int Int32Value
        {
            get
            {
                if (Type == PlayScriptValueType.Int)
                    return int32Value;

                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Int);
            }
        }

        /// <summary>
        /// Widens Int to float, so an Int 3 reads as 3f. This lets the mixed Int/Float operators
        /// below read both sides through this one getter; bools and vectors throw.
        /// </summary>
        public float SingleValue
        {
            get
            {
                switch (Type)
                {
                    case PlayScriptValueType.Int:
                        return int32Value;
                    case PlayScriptValueType.Float:
                        return singleValue;
                }
                throw new PlayScriptValueInvalidCastException(Type, PlayScriptValueType.Float);
            }
        }

        public PlayScriptValueType Type
        {
            get { return type; }
        }

        /// <summary>
        /// Picks the tag from the runtime type of value. Because the six types are sealed value
        /// types, each check matches only that exact type. A null value throws
        /// NullReferenceException at GetType. An unsupported type such as double or string leaves
        /// every field zeroed and the tag at default(PlayScriptValueType).
        /// </summary>
        public PlayScriptValue(object value) : this()
        {
            System.Type t = value.GetType();
            if (typeof(bool).IsAssignableFrom(t))
            {
                booleanValue = (bool)value;
                type = PlayScriptValueType.Bool;
            }
            if (typeof(int).IsAssignableFrom(t))
            {
                int32Value = (int)value;
                type = PlayScriptValueType.Int;
            }
            if (typeof(float).IsAssignableFrom(t))
            {
                singleValue = (float)value;
                type = PlayScriptValueType.Float;
            }
            if (typeof(Vector2) == t)
            {
                vector2Value = (Vector2)value;
                type = PlayScriptValueType.Vector2;
            }
            if (typeof(Vector3) == t)
            {
                vector3Value = (Vector3)value;
                type = PlayScriptValueType.Vector3;
            }
            if (typeof(Vector4) == t)
            {
                vector4Value = (Vector4)value;
                type = PlayScriptValueType.Vector4;
            }
        }
        /// <summary>
        /// Each typed constructor chains to this(), so the whole struct starts zeroed, including
        /// payload bytes a bool or int does not cover, before the one field and its tag are set.
        /// </summary>
        public PlayScriptValue(bool value) : this()
        {
            booleanValue = value;
            type = PlayScriptValueType.Bool;
        }
        public PlayScriptValue(int value) : this()
        {
            int32Value = value;
            type = PlayScriptValueType.Int;
        }
        public PlayScriptValue(float value) : this()
        {
            singleValue = value;
            type = PlayScriptValueType.Float;
        }
        public PlayScriptValue(Vector2 value) : this()
        {
            vector2Value = value;
            type = PlayScriptValueType.Vector2;
        }
        public PlayScriptValue(Vector3 value) : this()
        {
            vector3Value = value;
            type = PlayScriptValueType.Vector3;
        }
        public PlayScriptValue(Vector4 value) : this()
        {
            vector4Value = value;
            type = PlayScriptValueType.Vector4;
        }

        /// <summary>
        /// Formats by tag. Bools become lowercase "true"/"false" through the helper below rather
        /// than bool's "True"/"False". Numbers use the current culture's default formatting,
        /// vectors use Unity's ToString, and an unrecognised tag returns the tag's own name.
        /// </summary>
        public string ToValueString()
        {
            switch (this.type)
            {
                case PlayScriptValueType.Bool:
                    return ToString(BooleanValue);
                case PlayScriptValueType.Int:
                    return Int32Value.ToString();
                case PlayScriptValueType.Float:
                    return SingleValue.ToString();
                case PlayScriptValueType.Vector2:
                    return Vector2Value.ToString();
                case PlayScriptValueType.Vector3:
                    return Vector3Value.ToString();
                case PlayScriptValueType.Vector4:
                    return Vector4Value.ToString();
            }
            return type.ToString();
        }

        static string ToString(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Both operands arrive already evaluated, so this does not short-circuit. It accepts only
        /// Bool with Bool, since Combine returns Bool only when both tags are Bool, and throws for
        /// anything else, including Ints.
        /// </summary>
        public static PlayScriptValue LogicAnd(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.Combine(left, right) == PlayScriptValueType.Bool)
            {
                return new PlayScriptValue(left.BooleanValue && right.BooleanValue);
            }
            throw new PlayScriptValueInvalidOperationException("&&", left, right);
        }

        /// <summary>
        /// Int-only: a Float operand makes Combine yield Float, and the call throws.
        /// </summary>
        public static PlayScriptValue BitwiseOr(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.Combine(left, right) == PlayScriptValueType.Int)
            {
                return new PlayScriptValue(left.Int32Value | right.Int32Value);
            }
            throw new PlayScriptValueInvalidOperationException("|", left, right);
        }

        /// <summary>
        /// Logical exclusive-or for two Bools and bitwise for two Ints. A Bool mixed with an Int
        /// combines to None and throws.
        /// </summary>
        public static PlayScriptValue Xor(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Bool:
                    return new PlayScriptValue(left.BooleanValue ^ right.BooleanValue);
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value ^ right.Int32Value);
            }
            throw new PlayScriptValueInvalidOperationException("^", left, right);
        }

        /// <summary>
        /// The shift count comes from the right Int, and C# uses only its low five bits, so 1
        /// &lt;&lt; 33 gives 2.
        /// </summary>
        public static PlayScriptValue BitShiftLeft(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.Combine(left, right) == PlayScriptValueType.Int)
            {
                return new PlayScriptValue(left.Int32Value << right.Int32Value);
            }
            throw new PlayScriptValueInvalidOperationException("<<", left, right);
        }

        /// <summary>
        /// Arithmetic shift that keeps the sign, so -8 &gt;&gt; 1 gives -4. The count is masked to
        /// five bits, as with the left shift.
        /// </summary>
        public static PlayScriptValue BitShiftRight(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.Combine(left, right) == PlayScriptValueType.Int)
            {
                return new PlayScriptValue(left.Int32Value >> right.Int32Value);
            }
            throw new PlayScriptValueInvalidOperationException(">>", left, right);
        }

        public static PlayScriptValue BitwiseAnd(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.Combine(left, right) == PlayScriptValueType.Int)
            {
                return new PlayScriptValue(left.Int32Value & right.Int32Value);
            }
            throw new PlayScriptValueInvalidOperationException("&", left, right);
        }

        /// <summary>
        /// Like LogicAnd, it takes both sides already evaluated and accepts only two Bools.
        /// </summary>
        public static PlayScriptValue LogicOr(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.Combine(left, right) == PlayScriptValueType.Bool)
            {
                return new PlayScriptValue(left.BooleanValue || right.BooleanValue);
            }
            throw new PlayScriptValueInvalidOperationException("||", left, right);
        }

        /// <summary>
        /// Negates Equals. Equals returns false rather than throwing for mismatched tags, so a Bool
        /// compared with an Int is reported as not equal instead of raising an error.
        /// </summary>
        public static PlayScriptValue NotEquals(PlayScriptValue left, PlayScriptValue right)
        {
            return new PlayScriptValue(!Equals(left, right).BooleanValue);
        }

        /// <summary>
        /// Returns a plain bool and requires identical tags. Int 1 and Float 1f are therefore not
        /// strictly equal here, although Equals treats them as equal. A tag outside the six cases
        /// compares false.
        /// </summary>
        public static bool StrictEquals(PlayScriptValue left, PlayScriptValue right)
        {
            if (left.Type != right.Type)
                return false;

            switch (left.Type)
            {
                case PlayScriptValueType.Bool:
                    return left.BooleanValue == right.BooleanValue;
                case PlayScriptValueType.Int:
                    return left.Int32Value == right.Int32Value;
                case PlayScriptValueType.Float:
                    return left.SingleValue == right.SingleValue;
                case PlayScriptValueType.Vector2:
                    return left.Vector2Value == right.Vector2Value;
                case PlayScriptValueType.Vector3:
                    return left.Vector3Value == right.Vector3Value;
                case PlayScriptValueType.Vector4:
                    return left.Vector4Value == right.Vector4Value;
            }
            return false;
        }

        /// <summary>
        /// Loose equality returned as a Bool value. Int and Float are compared as floats after
        /// Combine promotes them, so Int 1 equals Float 1f. Vectors use Unity's == operator, which
        /// tolerates very small differences. Any pair Combine cannot reconcile yields false instead
        /// of throwing.
        /// </summary>
        public static PlayScriptValue Equals(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Bool:
                    return new PlayScriptValue(left.BooleanValue == right.BooleanValue);
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value == right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue == right.SingleValue);
                case PlayScriptValueType.Vector2:
                    return new PlayScriptValue(left.Vector2Value == right.Vector2Value);
                case PlayScriptValueType.Vector3:
                    return new PlayScriptValue(left.Vector3Value == right.Vector3Value);
                case PlayScriptValueType.Vector4:
                    return new PlayScriptValue(left.Vector4Value == right.Vector4Value);
            }
            return new PlayScriptValue(false);
        }

        /// <summary>
        /// Int plus Int stays Int and wraps on overflow in an unchecked context. Any Int/Float mix
        /// becomes Float, so 2 + 0.5f gives 2.5f. Vectors of the same size add component-wise, and
        /// Bool operands throw.
        /// </summary>
        public static PlayScriptValue Plus(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value + right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue + right.SingleValue);
                case PlayScriptValueType.Vector2:
                    return new PlayScriptValue(left.Vector2Value + right.vector2Value);
                case PlayScriptValueType.Vector3:
                    return new PlayScriptValue(left.Vector3Value + right.vector3Value);
                case PlayScriptValueType.Vector4:
                    return new PlayScriptValue(left.Vector4Value + right.vector4Value);
            }
            throw new PlayScriptValueInvalidOperationException("+", left, right);
        }

        /// <summary>
        /// Uses the same type rules as Plus: Int stays Int, mixed scalars become Float, and only
        /// vectors of the same size subtract.
        /// </summary>
        public static PlayScriptValue Minus(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value - right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue - right.SingleValue);
                case PlayScriptValueType.Vector2:
                    return new PlayScriptValue(left.Vector2Value - right.Vector2Value);
                case PlayScriptValueType.Vector3:
                    return new PlayScriptValue(left.Vector3Value - right.Vector3Value);
                case PlayScriptValueType.Vector4:
                    return new PlayScriptValue(left.Vector4Value - right.Vector4Value);
            }
            throw new PlayScriptValueInvalidOperationException("-", left, right);
        }

        /// <summary>
        /// Scalars multiply with the usual Int/Float promotion. A vector times a scalar, in either
        /// order, scales each component, with an Int scalar widened through SingleValue: Vector2
        /// (1, 2) times Int 3 gives (3, 6). Vector times vector, or anything with a Bool, falls
        /// through to the throw.
        /// </summary>
        public static PlayScriptValue Multiply(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value * right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue * right.SingleValue);
            }
            // A vector meeting a scalar makes Combine return None, so the switch above misses it
            // and that case is caught here. The vector side's tag decides the result type.
            if (PlayScriptValueTypeUtility.IsVector(left) && PlayScriptValueTypeUtility.IsScalar(right))
            {
                switch (left.Type)
                {
                    case PlayScriptValueType.Vector2:
                        return new PlayScriptValue(left.Vector2Value * right.SingleValue);
                    case PlayScriptValueType.Vector3:
                        return new PlayScriptValue(left.Vector3Value * right.SingleValue);
                    case PlayScriptValueType.Vector4:
                        return new PlayScriptValue(left.Vector4Value * right.SingleValue);
                }

            }
            if (PlayScriptValueTypeUtility.IsScalar(left) && PlayScriptValueTypeUtility.IsVector(right))
            {
                switch (right.Type)
                {
                    case PlayScriptValueType.Vector2:
                        return new PlayScriptValue(left.SingleValue * right.Vector2Value);
                    case PlayScriptValueType.Vector3:
                        return new PlayScriptValue(left.SingleValue * right.Vector3Value);
                    case PlayScriptValueType.Vector4:
                        return new PlayScriptValue(left.SingleValue * right.Vector4Value);
                }

            }
            throw new PlayScriptValueInvalidOperationException("*", left, right);
        }

        /// <summary>
        /// Accepts any two scalars and truncates each side to int before dividing, so 7.9 // 2
        /// computes 7 / 2 = 3, and -7 // 2 gives -3. A right side that truncates to 0, such as 0.5,
        /// throws DivideByZeroException.
        /// </summary>
        public static PlayScriptValue IntegerDivide(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.IsScalar(PlayScriptValueTypeUtility.Combine(left, right)))
            {
                return new PlayScriptValue(left.GetCastInt32Value() / right.GetCastInt32Value());

            }
            throw new PlayScriptValueInvalidOperationException("//", left, right);
        }

        /// <summary>
        /// Always divides as floats, even for two Ints, so 7 / 2 gives 3.5f. Dividing by zero
        /// yields infinity or NaN instead of throwing.
        /// </summary>
        public static PlayScriptValue Divide(PlayScriptValue left, PlayScriptValue right)
        {
            if (PlayScriptValueTypeUtility.IsScalar(PlayScriptValueTypeUtility.Combine(left, right)))
            {
                return new PlayScriptValue(left.SingleValue / right.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException("/", left, right);
        }

        /// <summary>
        /// Int % Int stays Int and throws DivideByZeroException on a zero divisor. With any Float
        /// operand the remainder is a float. In both forms the sign follows the left side, so -7 %
        /// 3 gives -1.
        /// </summary>
        public static PlayScriptValue Modulo(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value % right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue % right.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException("%", left, right);
        }

        /// <summary>
        /// This and the three comparisons below accept only scalars and return a Bool value. They
        /// compare as floats once either side is a Float; Bools and vectors throw.
        /// </summary>
        public static PlayScriptValue LessThan(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value < right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue < right.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException("<", left, right);
        }

        public static PlayScriptValue LessThanEquals(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value <= right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue <= right.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException("<=", left, right);
        }

        public static PlayScriptValue GreaterThan(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value > right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue > right.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException(">", left, right);
        }

        public static PlayScriptValue GreaterThanEquals(PlayScriptValue left, PlayScriptValue right)
        {
            switch (PlayScriptValueTypeUtility.Combine(left, right))
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(left.Int32Value >= right.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(left.SingleValue >= right.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException(">=", left, right);
        }

        /// <summary>
        /// Unary negation for scalars only; negating int.MinValue gives int.MinValue again in an
        /// unchecked context.
        /// </summary>
        public static PlayScriptValue Minus(PlayScriptValue value)
        {
            switch (value.Type)
            {
                case PlayScriptValueType.Int:
                    return new PlayScriptValue(-value.Int32Value);
                case PlayScriptValueType.Float:
                    return new PlayScriptValue(-value.SingleValue);
            }
            throw new PlayScriptValueInvalidOperationException("-", value);
        }

        /// <summary>
        /// Logical negation for Bools only; Ints are not treated as true or false.
        /// </summary>
        public static PlayScriptValue Not(PlayScriptValue value)
        {
            if (value.Type == PlayScriptValueType.Bool)
            {
                return new PlayScriptValue(!value.BooleanValue);
            }
            throw new PlayScriptValueInvalidOperationException("!", value);
        }

        /// <summary>
        /// Delegates to ToValueString, so string formatting and concatenation show the payload
        /// rather than the struct's type name.
        /// </summary>
        public override string ToString()
        {
            return ToValueString();
        }
    }
}
