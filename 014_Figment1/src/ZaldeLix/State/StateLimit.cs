using System.IO;

namespace ZaldeLix.State
{
    /// <summary>
    /// The byte range [index, index + count) of one state inside a save chunk's data. Stored as two
    /// UInt32 (8 bytes), the same size as SaveChunk's filler entries.
    /// </summary>
    public struct StateLimit
    {
        public uint index;
        public uint count;

        public StateLimit(uint index, uint count)
        {
            this.index = index;
            this.count = count;
        }

        public static StateLimit Read(BinaryReader reader)
        {
            uint index = reader.ReadUInt32();
            return new StateLimit(index, reader.ReadUInt32());
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(index);
            writer.Write(count);
        }
    }
}
