/*
 * Exposes one section of a save chunk through the IReader interface by handing each call, with its
 * arguments as given, to the LimitedMemoryStreamReader passed to the constructor. The wrapper
 * holds nothing but that reader, so it adds no buffering, caching or checks. Position, how far
 * reads may go, and the meaning of each result all come from the wrapped reader. Callers can treat
 * it as any other IReader and make reads in whatever order the section's layout needs.
 */
using System;
using UnityEngine;

namespace ZaldeLix.State
{
    /// <summary>
    /// Reads one tagged section of a save chunk (see SaveVersion3Utility.GetReader); every read
    /// goes to the wrapped LimitedMemoryStreamReader, which stops at the end of the section.
    /// </summary>
    public class SingleReadLimitedMemoryStreamReader : IReader
    {
        /// <summary>
        /// The only field. It is set once in the constructor and never replaced, so every member
        /// below reads from the same wrapped reader.
        /// </summary>
        private readonly LimitedMemoryStreamReader reader;

        public SingleReadLimitedMemoryStreamReader(LimitedMemoryStreamReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Read from the wrapped reader on each access rather than tracked here, so it always
        /// reports that reader's current value.
        /// </summary>
        public long Position => reader.Position;

        /// <summary>
        /// Single-value reads return the wrapped reader's value as it comes; nothing is converted
        /// or validated at this level.
        /// </summary>
        public bool ReadBoolean() => reader.ReadBoolean();
        /// <summary>
        /// Whole-array overloads return the wrapped reader's bool unchanged, so what true or false
        /// signals is decided there.
        /// </summary>
        public bool Read(bool[] buffer) => reader.Read(buffer);
        /// <summary>
        /// Ranged overloads pass index and count straight through without checking them against the
        /// buffer's length, and return the wrapped reader's int as is.
        /// </summary>
        public int Read(bool[] buffer, int index, int count) => reader.Read(buffer, index, count);
        public byte ReadByte() => reader.ReadByte();
        /// <summary>
        /// Some overloads fill a buffer of another element type: int[] here and for the other small
        /// integer types, and Vector4[] for colors, quaternions, rects and vectors. They are
        /// forwarded like the rest, so the layout of those buffers is set by the wrapped reader.
        /// </summary>
        public bool ReadByte(int[] buffer) => reader.ReadByte(buffer);
        public bool Read(byte[] buffer) => reader.Read(buffer);
        public int Read(byte[] buffer, int index, int count) => reader.Read(buffer, index, count);
        public char ReadChar() => reader.ReadChar();
        public bool Read(char[] buffer) => reader.Read(buffer);
        public int Read(char[] buffer, int index, int count) => reader.Read(buffer, index, count);
        public Color ReadColor() => reader.ReadColor();
        public Color ReadColorHDR() => reader.ReadColorHDR();
        public bool ReadColor(Vector4[] buffer) => reader.ReadColor(buffer);
        public bool Read(Color[] buffer) => reader.Read(buffer);
        public Color32 ReadColor32() => reader.ReadColor32();
        public bool Read(Color32[] buffer) => reader.Read(buffer);
        public decimal ReadDecimal() => reader.ReadDecimal();
        public bool Read(decimal[] buffer) => reader.Read(buffer);
        public double ReadDouble() => reader.ReadDouble();
        public bool Read(double[] buffer) => reader.Read(buffer);
        public short ReadInt16() => reader.ReadInt16();
        public bool ReadInt16(int[] buffer) => reader.ReadInt16(buffer);
        public bool Read(short[] buffer) => reader.Read(buffer);
        public int ReadInt32() => reader.ReadInt32();
        public bool Read(int[] buffer) => reader.Read(buffer);
        public long ReadInt64() => reader.ReadInt64();
        public bool Read(long[] buffer) => reader.Read(buffer);
        public Matrix4x4 ReadMatrix() => reader.ReadMatrix();
        public bool Read(Matrix4x4[] buffer) => reader.Read(buffer);
        public Quaternion ReadQuaternion() => reader.ReadQuaternion();
        public bool ReadQuaternion(Vector4[] buffer) => reader.ReadQuaternion(buffer);
        public bool Read(Quaternion[] buffer) => reader.Read(buffer);
        public Rect ReadRect() => reader.ReadRect();
        public bool ReadRect(Vector4[] buffer) => reader.ReadRect(buffer);
        public bool Read(Rect[] buffer) => reader.Read(buffer);
        public sbyte ReadSByte() => reader.ReadSByte();
        public bool ReadSByte(int[] buffer) => reader.ReadSByte(buffer);
        public bool Read(sbyte[] buffer) => reader.Read(buffer);
        public float ReadSingle() => reader.ReadSingle();
        public bool Read(float[] buffer) => reader.Read(buffer);
        public string ReadString() => reader.ReadString();
        public bool Read(string[] buffer) => reader.Read(buffer);
        /// <summary>
        /// Type values go through the same wrapped reader, so how a Type is stored and resolved is
        /// decided there too.
        /// </summary>
        public Type ReadType() => reader.ReadType();
        public bool Read(Type[] buffer) => reader.Read(buffer);
        public ushort ReadUInt16() => reader.ReadUInt16();
        public bool ReadUInt16(int[] buffer) => reader.ReadUInt16(buffer);
        public bool Read(ushort[] buffer) => reader.Read(buffer);
        public uint ReadUInt32() => reader.ReadUInt32();
        public bool Read(uint[] buffer) => reader.Read(buffer);
        public ulong ReadUInt64() => reader.ReadUInt64();
        public bool Read(ulong[] buffer) => reader.Read(buffer);
        public Vector2 ReadVector2() => reader.ReadVector2();
        public bool ReadVector2(Vector4[] buffer) => reader.ReadVector2(buffer);
        public bool Read(Vector2[] buffer) => reader.Read(buffer);
        public Vector3 ReadVector3() => reader.ReadVector3();
        public bool ReadVector3(Vector4[] buffer) => reader.ReadVector3(buffer);
        public bool Read(Vector3[] buffer) => reader.Read(buffer);
        public Vector4 ReadVector4() => reader.ReadVector4();
        public bool Read(Vector4[] buffer) => reader.Read(buffer);
    }
}
