/*
 * Turns bools, ints, floats, strings and Unity vectors and quaternions into byte arrays and back.
 * It uses BitConverter, which follows the machine's byte order, and UTF-8 for text. Array
 * overloads convert each element and join the results in order. Readers take a byte array, a start
 * offset and a count in bytes. They check the count against the size constants and, on a mismatch,
 * log through Log and return a fallback value. Vector and quaternion readers decode through
 * ToFloatArray, and Join concatenates pieces, so a buffer built from joined GetBytes calls reads
 * back at matching offsets.
 */
using System.Collections.Generic;
using System.Text;
using ZaldeLix.Utility;
using UnityEngine;

public static class ByteHelper
{
    /// <summary>
    /// Sizes are in bytes and match what the GetBytes overloads produce: a Vector2 is two 4-byte
    /// floats, a Vector3 three and a Quaternion four.
    /// </summary>
    public const int BOOL_SIZE = 1;
    public const int INT_SIZE = 4;
    public const int FLOAT_SIZE = 4;
    public const int VECTOR2_SIZE = 8;
    public const int VECTOR3_SIZE = 12;
    public const int QUATERNION_SIZE = 16;

    public static byte[] GetBytes(bool boolean)
    {
        return System.BitConverter.GetBytes(boolean);
    }

    /// <summary>
    /// Because of params, GetBytes(true, false) gives 2 bytes. A single bool argument binds to the
    /// non-params overload above.
    /// </summary>
    public static byte[] GetBytes(params bool[] booleans)
    {
        // This works in two passes: the first converts each value and sums the lengths so the
        // result is allocated once, and the second copies the pieces in input order.
        var bytesArray = new byte[booleans.Length][];
        var totalLength = 0;
        for (var i = 0; i < booleans.Length; i++)
        {
            bytesArray[i] = GetBytes(booleans[i]);
            totalLength += bytesArray[i].Length;
        }

        var index = 0;
        var allBytes = new byte[totalLength];
        for (var i = 0; i < bytesArray.Length; i++)
            for (var j = 0; j < bytesArray[i].Length; j++)
                allBytes[index++] = bytesArray[i][j];

        return allBytes;
    }

    public static byte[] GetBytes(int integer)
    {
        return System.BitConverter.GetBytes(integer);
    }

    /// <summary>
    /// Three ints give 12 bytes, with element i starting at byte 4 * i.
    /// </summary>
    public static byte[] GetBytes(int[] integers)
    {
        var bytesArray = new byte[integers.Length][];
        var totalLength = 0;
        for (var i = 0; i < integers.Length; i++)
        {
            bytesArray[i] = GetBytes(integers[i]);
            totalLength += bytesArray[i].Length;
        }

        var index = 0;
        var allBytes = new byte[totalLength];
        for(var i = 0; i < bytesArray.Length; i++)
            for (var j = 0; j < bytesArray[i].Length; j++)
                allBytes[index++] = bytesArray[i][j];

        return allBytes;
    }

    public static byte[] GetBytes(float single)
    {
        return System.BitConverter.GetBytes(single);
    }

    public static byte[] GetBytes(float[] singles)
    {
        var bytesArray = new byte[singles.Length][];
        var totalLength = 0;
        for (var i = 0; i < singles.Length; i++)
        {
            bytesArray[i] = GetBytes(singles[i]);
            totalLength += bytesArray[i].Length;
        }

        var index = 0;
        var allBytes = new byte[totalLength];
        for (var i = 0; i < bytesArray.Length; i++)
            for (var j = 0; j < bytesArray[i].Length; j++)
                allBytes[index++] = bytesArray[i][j];

        return allBytes;
    }

    public static byte[] GetBytes(string s)
    {
        // No length prefix is written. The reader must know the byte count, which differs from the
        // character count for non-ASCII text.
        return System.Text.Encoding.UTF8.GetBytes(s);
    }

    public static byte[] GetBytes(Vector2 vector)
    {
        // Written as x then y, 8 bytes, which is the order ToVector2 reads back.
        return GetBytes(new float[] { vector.x, vector.y });
    }

    public static byte[] GetBytes(Vector2[] vectors)
    {
        var bytesArray = new byte[vectors.Length][];
        var totalLength = 0;
        for (var i = 0; i < vectors.Length; i++)
        {
            bytesArray[i] = GetBytes(vectors[i]);
            totalLength += bytesArray[i].Length;
        }

        var index = 0;
        var allBytes = new byte[totalLength];
        for (var i = 0; i < bytesArray.Length; i++)
            for (var j = 0; j < bytesArray[i].Length; j++)
                allBytes[index++] = bytesArray[i][j];

        return allBytes;
    }

    public static byte[] GetBytes(Vector3 vector)
    {
        return GetBytes(new float[] { vector.x, vector.y, vector.z });
    }

    public static byte[] GetBytes(Vector3[] vectors)
    {
        var bytesArray = new byte[vectors.Length][];
        var totalLength = 0;
        for (var i = 0; i < vectors.Length; i++)
        {
            bytesArray[i] = GetBytes(vectors[i]);
            totalLength += bytesArray[i].Length;
        }

        var index = 0;
        var allBytes = new byte[totalLength];
        for (var i = 0; i < bytesArray.Length; i++)
            for (var j = 0; j < bytesArray[i].Length; j++)
                allBytes[index++] = bytesArray[i][j];

        return allBytes;
    }

    public static byte[] GetBytes(Quaternion quaterneon)
    {
        // Written in x, y, z, w order, which matches the Quaternion constructor arguments used by
        // ToQuaterneon.
        return GetBytes(new float[] { quaterneon.x, quaterneon.y, quaterneon.z, quaterneon.w });
    }

    public static byte[] GetBytes(Quaternion[] quaterneons)
    {
        var bytesArray = new byte[quaterneons.Length][];
        var totalLength = 0;
        for (var i = 0; i < quaterneons.Length; i++)
        {
            bytesArray[i] = GetBytes(quaterneons[i]);
            totalLength += bytesArray[i].Length;
        }

        var index = 0;
        var allBytes = new byte[totalLength];
        for (var i = 0; i < bytesArray.Length; i++)
            for (var j = 0; j < bytesArray[i].Length; j++)
                allBytes[index++] = bytesArray[i][j];

        return allBytes;
    }

    public static bool ToBool(byte[] bytes, int offset, int count)
    {
        // On a mismatch this returns false, which looks the same as a decoded false and is only
        // distinguishable through the logged error.
        if (count != BOOL_SIZE) 
        {
            LogIncorrectCountError(count, typeof(bool));
            return false;
        }
        return System.BitConverter.ToBoolean(bytes, offset);
    }

    public static bool[] ToBoolArray(byte[] bytes, int offset, int count)
    {
        // A count of 0 passes this check for every array reader and yields an empty array rather
        // than null.
        if(count % BOOL_SIZE != 0)
        {
            LogIncorrectCountError(count, typeof(bool[]));
            return null;
        }
        // count is a byte count, and each bool takes one byte, read at offset + i.
        var booleans = new bool[count/BOOL_SIZE];
        for (var i = 0; i < booleans.Length; i++)
            booleans[i] = System.BitConverter.ToBoolean(bytes, offset + i);
        return booleans;
    }

    public static int ToInt(byte[] bytes, int offset, int count)
    {
        if (count != INT_SIZE)
        {
            LogIncorrectCountError(count, typeof(int));
            // The -1 fallback is also a valid decoded int, so only the log marks the failure.
            return -1;
        }
        return System.BitConverter.ToInt32(bytes, offset);
    }

    public static int[] ToIntArray(byte[] bytes, int offset, int count)
    {
        if (count % INT_SIZE != 0)
        {
            LogIncorrectCountError(count, typeof(int[]));
            return null;
        }
        // With count 12 and offset 4, three ints are read from bytes 4, 8 and 12.
        var integers = new int[count/INT_SIZE];
        for (var i = 0; i < integers.Length; i++)
            integers[i] = System.BitConverter.ToInt32(bytes, offset + (i*INT_SIZE));
        return integers;
    }

    public static float ToFloat(byte[] bytes, int offset, int count)
    {
        if (count != FLOAT_SIZE)
        {
            LogIncorrectCountError(count, typeof(float));
            // The NaN fallback lets a caller detect the failure with float.IsNaN.
            return float.NaN;
        }
        return System.BitConverter.ToSingle(bytes, offset);
    }

    public static float[] ToFloatArray(byte[] bytes, int offset, int count)
    {
        if (count % FLOAT_SIZE != 0)
        {
            LogIncorrectCountError(count, typeof(float[]));
            return null;
        }
        var floats = new float[count/FLOAT_SIZE];
        for (var i = 0; i < floats.Length; i++)
            floats[i] = System.BitConverter.ToSingle(bytes, offset + (i*FLOAT_SIZE));
        return floats;
    }

    public static string ToString(byte[] bytes, int offset, int count)
    {
        // Here there is no size check: exactly count bytes from offset are decoded as UTF-8.
        return System.Text.Encoding.UTF8.GetString(bytes, offset, count);
    }

    public static Vector2 ToVector2(byte[] bytes, int offset, int count)
    {
        if (count != VECTOR2_SIZE)
        {
            LogIncorrectCountError(count, typeof(Vector2));
            return Vector2Utility.zero;
        }
        // count has already been checked to equal 8, so ToFloatArray returns exactly two floats.
        var floats = ToFloatArray(bytes, offset, count);
        return new Vector2(floats[0], floats[1]);
    }

    public static Vector2[] ToVector2Array(byte[] bytes, int offset, int count)
    {
        if (count % VECTOR2_SIZE != 0)
        {
            LogIncorrectCountError(count, typeof(Vector2[]));
            return null;
        }

        var vectors = new Vector2[count/VECTOR2_SIZE];
        for (var i = 0; i < vectors.Length; i++)
            vectors[i] = ToVector2(bytes, offset + (i*VECTOR2_SIZE), VECTOR2_SIZE);
        return vectors;
    }

    public static Vector3 ToVector3(byte[] bytes, int offset, int count)
    {
        if (count != VECTOR3_SIZE)
        {
            LogIncorrectCountError(count, typeof(Vector3));
            return Vector3Utility.zero;
        }
        // count has already been checked to equal 12, so ToFloatArray returns exactly three
        // floats.
        var floats = ToFloatArray(bytes, offset, count);
        return new Vector3(floats[0], floats[1], floats[2]);
    }

    public static Vector3[] ToVector3Array(byte[] bytes, int offset, int count)
    {
        if (count%VECTOR3_SIZE != 0)
        {
            LogIncorrectCountError(count, typeof (Vector3[]));
            return null;
        }

        var vectors = new Vector3[count/VECTOR3_SIZE];
        for(var i = 0; i < vectors.Length; i++)
            vectors[i] = ToVector3(bytes, offset + (i*VECTOR3_SIZE), VECTOR3_SIZE);
        return vectors;
    }

    public static Quaternion ToQuaterneon(byte[] bytes, int offset, int count)
    {
        if (count != QUATERNION_SIZE)
        {
            LogIncorrectCountError(count, typeof(Quaternion));
            // A mismatch gives identity, a harmless rotation, rather than an all-zero quaternion.
            return QuaternionUtility.identity;
        }
        var floats = ToFloatArray(bytes, offset, count);
        return new Quaternion(floats[0], floats[1], floats[2], floats[3]);
    }

    public static Quaternion[] ToQuaterneonArray(byte[] bytes, int offset, int count)
    {
        if (count % QUATERNION_SIZE != 0)
        {
            LogIncorrectCountError(count, typeof(Quaternion[]));
            return null;
        }

        var quaterneons = new Quaternion[count/QUATERNION_SIZE];
        for(var i = 0; i < quaterneons.Length; i++)
            quaterneons[i] = ToQuaterneon(bytes, offset + (i*QUATERNION_SIZE), QUATERNION_SIZE);
        return quaterneons;
    }

    public static byte[] Join(params byte[][] arrays)
    {
        // The inner arrays are appended in argument order.
        var byteList = new List<byte>();
        for (var i = 0; i < arrays.Length; i++)
            for (var j = 0; j < arrays[i].Length; j++)
                byteList.Add(arrays[i][j]);
        return byteList.ToArray();
    }

    static void LogIncorrectCountError(int countGiven, System.Type targetType)
    {
        // The message reads, for example, "[ByteHelper] Incorrect count (3) given for
        // System.Int32", because the Type is formatted by its full name.
        LogError("Incorrect count ({0}) given for {1}", countGiven, targetType);
    }

    static void LogError(string format, params object[] args)
    {
        Log.ErrorNoContext("[ByteHelper] " + string.Format(format, args));
    }
}
