using System.IO;

/// <summary>
/// Narrowing writes for the save chunk format: the value is cast to the written width.
/// </summary>
public static class BinaryWriterExtensions
{
    public static void WriteSByte(this BinaryWriter writer, int value)
    {
        writer.Write((sbyte)value);
    }

    public static void WriteUInt16(this BinaryWriter writer, long value)
    {
        writer.Write((ushort)value);
    }
}
