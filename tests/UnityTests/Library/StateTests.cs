/*
 * Round-trips values through the in-memory state writer and reader. Each value is written with the
 * overload for its type and read back with the matching typed call, so reads must follow the write
 * order exactly. A second test reads through a window set by a limit object that can be moved
 * between reads.
 */
using System.IO;
using UnityEngine;
using Xunit;
using ZaldeLix.State;

namespace UnityTests.Library
{
    public class StateTests
    {
        [Fact]
        public void EveryValueTypeReadsBackInOrder()
        {
            // The values sit at the edges of their types, such as ulong.MaxValue, a uint above
            // int.MaxValue, a long beyond 32 bits and a non-ASCII character, so a narrowing or
            // encoding slip would show. Colour is written both plain and as HDR, the HDR one with
            // a red of 2, beyond 0–1.
            var writer = new MemoryStreamStateWriter();
            writer.Write(true);
            writer.Write((byte)200);
            writer.Write((sbyte)-5);
            writer.Write('x');
            writer.Write((short)-300);
            writer.Write((ushort)60000);
            writer.Write(-70000);
            writer.Write(4000000000u);
            writer.Write(-5000000000L);
            writer.Write(ulong.MaxValue);
            writer.Write(1.5f);
            writer.Write(2.25d);
            writer.Write(3.125m);
            writer.Write("héllo");
            writer.Write(new Vector2(1, 2));
            writer.Write(new Vector3(1, 2, 3));
            writer.Write(new Vector4(1, 2, 3, 4));
            writer.Write(new Quaternion(0, 0, 0, 1));
            writer.Write(new Color(1f, 0f, 1f, 1f));
            writer.WriteColorHDR(new Color(2f, 0f, 1f, 1f));
            writer.Write(new Rect(1, 2, 3, 4));
            writer.Write(Matrix4x4.identity);
            writer.Write(typeof(string));
            writer.Write(new[] { true, false, true, true, false, false, true, false, true, true });
            writer.Write(new[] { 7, 8, 9 });

            var reader = new MemoryStreamStateReader(writer.ToArray());
            Assert.True(reader.ReadBoolean());
            Assert.Equal(200, reader.ReadByte());
            Assert.Equal(-5, reader.ReadSByte());
            Assert.Equal('x', reader.ReadChar());
            Assert.Equal(-300, reader.ReadInt16());
            Assert.Equal(60000, reader.ReadUInt16());
            Assert.Equal(-70000, reader.ReadInt32());
            Assert.Equal(4000000000u, reader.ReadUInt32());
            Assert.Equal(-5000000000L, reader.ReadInt64());
            Assert.Equal(ulong.MaxValue, reader.ReadUInt64());
            Assert.Equal(1.5f, reader.ReadSingle());
            Assert.Equal(2.25d, reader.ReadDouble());
            Assert.Equal(3.125m, reader.ReadDecimal());
            Assert.Equal("héllo", reader.ReadString());
            Assert.Equal(new Vector2(1, 2), reader.ReadVector2());
            Assert.Equal(new Vector3(1, 2, 3), reader.ReadVector3());
            Assert.Equal(new Vector4(1, 2, 3, 4), reader.ReadVector4());
            Assert.Equal(new Quaternion(0, 0, 0, 1), reader.ReadQuaternion());
            Assert.Equal(new Color(1f, 0f, 1f, 1f), reader.ReadColor());
            Assert.Equal(new Color(2f, 0f, 1f, 1f), reader.ReadColorHDR());
            Assert.Equal(new Rect(1, 2, 3, 4), reader.ReadRect());
            Assert.Equal(Matrix4x4.identity, reader.ReadMatrix());
            Assert.Equal(typeof(string), reader.ReadType());
            var flags = new bool[10];
            // An array read fills a caller-made array of the written length and returns true on
            // success.
            Assert.True(reader.Read(flags));
            Assert.Equal(new[] { true, false, true, true, false, false, true, false, true, true }, flags);
            var ints = new int[3];
            Assert.True(reader.Read(ints));
            Assert.Equal(new[] { 7, 8, 9 }, ints);
            // A Position equal to the full length shows that the reads consumed every written
            // byte, with none left over.
            Assert.Equal(reader.Position, writer.ToArray().Length);
        }

        [Fact]
        public void LimitedReaderStopsAtItsLimit()
        {
            var writer = new MemoryStreamStateWriter();
            writer.Write(11);
            writer.Write(22);
            var stream = new MemoryStream(writer.ToArray());

            // Each int costs a tag byte, a count and four bytes: nine in all.
            var limit = new ReferenceStateLimit(0, 9);
            // The limit from 0 to 9 covers just the first int.
            var reader = new LimitedMemoryStreamReader(stream, limit);
            Assert.Equal(11, reader.ReadInt32());
            // A read past the limit gives 0 and leaves Position at 9 instead of reading the second
            // int.
            Assert.Equal(0, reader.ReadInt32());
            Assert.Equal(9, reader.Position);

            // Moving the limit lets the same reader go on.
            limit.Index = 9;
            // The reader keeps the limit object it was given, so changing Index on it applies to
            // later reads. The read then continues at byte 9 and yields 22.
            Assert.Equal(22, reader.ReadInt32());
        }
    }
}
