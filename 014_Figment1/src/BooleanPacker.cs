/// <summary>
/// Reads and writes single bits or small bit fields inside one byte, as the state writers here do
/// to pack several flags into one written byte. Positions count from the least significant bit. Bad
/// arguments are logged and yield 0 or false rather than the packed input.
/// </summary>
public static class BooleanPacker
{
    public const int BITS_IN_BYTE = 8;
    
    public static byte Set(this byte pack, int position, bool value)
    {
        if (position < 0 || position > BITS_IN_BYTE)
        {
            Log.ErrorNoContext("Attempted to set position {0}", position);
            return default(byte);
        }

        // Clears the bit first, then ORs in the new value; Set(0b0101, 1, true) gives 0b0111.
        return (byte)((pack & ~(1 << position)) | ((value ? 1 : 0) << position));
    }

    public static bool Get(this byte pack, int position)
    {
        if (position < 0 || position > BITS_IN_BYTE)
        {
            Log.ErrorNoContext("Attempted to get position {0}", position);
            return default(bool);
        }

        return ((pack & (1 << position)) != 0);
    }

    public static byte Set(byte pack, int position, int count, byte value)
    {
        if (count <= 0)
        {
            Log.ErrorNoContext("Count must be larger than zero.");
            return default(byte);
        }
        
        if (position < 0 || position > BITS_IN_BYTE)
        {
            Log.ErrorNoContext("Attempted to set position {0}", position);
            return default(byte);
        }
        if (position + count < 0 || position + count > BITS_IN_BYTE)
        {
            Log.ErrorNoContext("Attempted to set position {0}", position + count);
            return default(byte);
        }

        // The value must fit in count bits: with count 3, values 0 to 7 pass and 8 is rejected.
        if ((value >> count) != 0)
        {
            Log.ErrorNoContext("Value {0} is too large to fit in {1} bits.", value, count);
            return default(byte);
        }
        
        // The field is cleared first, then the new value is ORed in, so old bits in that range
        // do not stay set.
        return (byte)((pack & ~((0xFF >> (BITS_IN_BYTE - count)) << position)) | (value << position));
    }

    public static byte Get(byte pack, int position, int count)
    {
        if (count <= 0)
        {
            Log.ErrorNoContext("Count must be larger than zero.");
            return default(byte);
        }
        
        if (position < 0 || position > BITS_IN_BYTE)
        {
            Log.ErrorNoContext("Attempted to get position {0}", position);
            return default(byte);
        }
        if (position + count < 0 || position + count > BITS_IN_BYTE)
        {
            Log.ErrorNoContext("Attempted to get position {0}", position + count);
            return default(byte);
        }

        // Shifts the field down and masks off count bits: pack 0b10110100 with position 2 and
        // count 3 gives 0b101, which is 5.
        return (byte)((pack >> position) & (0xFF >> (BITS_IN_BYTE - count)));
    }
}
