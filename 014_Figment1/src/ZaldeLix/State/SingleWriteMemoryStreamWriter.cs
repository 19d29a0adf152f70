/*
 * Rewrites one identified region of a SaveChunk's shared MemoryStream in place. The constructor
 * snapshots the whole stream, then cuts the live stream off at the region's start and positions it
 * there. Every Write overload is forwarded to a MemoryStreamStateWriter over that stream, so each
 * write lands in the region. Dispose then records the region's new length with SaveChunk.SetLimit
 * and appends, from the snapshot, the bytes that followed the old region. Dispose must run for
 * every instance, because until then the live stream holds only the bytes before the region plus
 * the new ones.
 */
using System;
using System.Diagnostics;
using System.IO;
using ZaldeLix.Persistence;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ZaldeLix.State
{
    public class SingleWriteMemoryStreamWriter : IWriter, IDisposable
    {
        public class UnknownIdException : Exception
        {
            /// <summary>
            /// Thrown by the constructor when the chunk holds no limit for the id and forceLimit is
            /// false.
            /// </summary>
            public UnknownIdException(short id) : base($"The id '{id}' is not present in the savechunk")
            {
            }
        }

        private SaveChunk SaveChunk { get; set; }
        private short Identifier { get; set; }
        /// <summary>
        /// A full copy of the chunk taken before truncation; once the live stream is cut, it is the
        /// only source of the bytes after the region.
        /// </summary>
        private MemoryStream OriginalMemoryStream { get; set; }
        private MemoryStreamStateWriter MemoryStreamStateWriter { get; set; }

        /// <summary>
        /// The region's limit as it was before rewriting: index stays the start, and count still
        /// gives the old length when Dispose copies the tail.
        /// </summary>
        private StateLimit stateLimit;

        public SingleWriteMemoryStreamWriter(SaveChunk saveChunk, short identifier, bool forceLimit = false)
        {
            bool forceLimitInternal = false;
            if (!saveChunk.TryGetValue(identifier, out stateLimit))
            {
                // forceLimit lets a missing id be written as a new region instead of failing.
                if (forceLimit)
                {
                    forceLimitInternal = true;
                }
                else
                {
                    throw new UnknownIdException(identifier);
                }
            }

            SaveChunk = saveChunk;
            Identifier = identifier;
            saveChunk.ResetPosition();
            OriginalMemoryStream = new MemoryStream(saveChunk.MemoryStream.ToArray());
            if (forceLimitInternal)
            {
                // The missing id gets a limit built from the snapshot length and zero.
                stateLimit = new StateLimit((uint)OriginalMemoryStream.Length, 0);
            }
            // Truncates and then seeks to the region start, so writes replace the old region and
            // no stale bytes follow them.
            saveChunk.MemoryStream.SetLength(stateLimit.index);
            saveChunk.MemoryStream.Position = stateLimit.index;
            
            // Created after truncation so the inner writer starts at the region start.
            MemoryStreamStateWriter = new MemoryStreamStateWriter(saveChunk.MemoryStream);
        }

        private void SetLimit()
        {
            // The new count is how far writing moved past the region start: a region at 40 with
            // the stream at position 70 after writing gives a count of 30.
            SaveChunk.SetLimit(Identifier, stateLimit.index, SaveChunk.MemoryStream.Position - stateLimit.index);
        }

        private void WriteRemainder()
        {
            // Copies the snapshot from the old region's end onward. With index 40, an old count of
            // 20 and a 100-byte snapshot, bytes 60 to 99 are appended after the new data, giving
            // 110 bytes when 30 new bytes were written.
            if (stateLimit.index + stateLimit.count < OriginalMemoryStream.Length)
            {
                OriginalMemoryStream.Position = stateLimit.index + stateLimit.count;
                PersistenceUtility.CopyStream(OriginalMemoryStream, SaveChunk.MemoryStream);
            }
            else
            {
                // Reached when the old region ran to the snapshot's end, which leaves no tail to
                // restore.
                Debug.Log("Memory stream is bigger now");
            }
        }
        
        public void Dispose()
        {
            // SetLimit must come first, because it reads the live stream position, which copying
            // the tail moves.
            SetLimit();
            WriteRemainder();
            // Only the snapshot is disposed; the chunk's stream stays open for its owner.
            OriginalMemoryStream.Dispose();
        }

        /// <summary>
        /// Every Write overload forwards unchanged to the inner writer, and the array variants
        /// return its bool result.
        /// </summary>
        public void Write(double value) => MemoryStreamStateWriter.Write(value);
        public bool Write(double[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(ulong value) => MemoryStreamStateWriter.Write(value);
        public bool Write(ulong[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(uint value) => MemoryStreamStateWriter.Write(value);
        public bool Write(uint[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(ushort value) => MemoryStreamStateWriter.Write(value);
        public bool Write(ushort[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(string value) => MemoryStreamStateWriter.Write(value);
        public bool Write(string[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(float value) => MemoryStreamStateWriter.Write(value);
        public bool Write(float[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(sbyte value) => MemoryStreamStateWriter.Write(value);
        public bool Write(sbyte[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(long value) => MemoryStreamStateWriter.Write(value);
        public bool Write(long[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(int value) => MemoryStreamStateWriter.Write(value);
        public bool Write(int[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(decimal value) => MemoryStreamStateWriter.Write(value);
        public bool Write(decimal[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(char value) => MemoryStreamStateWriter.Write(value);
        public bool Write(char[] buffer) => MemoryStreamStateWriter.Write(buffer);
        public bool Write(char[] buffer, int index, int count) => MemoryStreamStateWriter.Write(buffer, index, count);

        public void Write(byte value) => MemoryStreamStateWriter.Write(value);
        public bool Write(byte[] buffer) => MemoryStreamStateWriter.Write(buffer);
        public bool Write(byte[] buffer, int index, int count) => MemoryStreamStateWriter.Write(buffer, index, count); 

        public void Write(bool value) => MemoryStreamStateWriter.Write(value);
        public bool Write(bool[] buffer) => MemoryStreamStateWriter.Write(buffer);
        public bool Write(bool[] buffer, int index, int count) => MemoryStreamStateWriter.Write(buffer, index, count);

        public void Write(short value) => MemoryStreamStateWriter.Write(value);
        public bool Write(short[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(UnityEngine.Vector2 value) => MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Vector2[] buffer) => MemoryStreamStateWriter.Write(buffer);
            
        public void Write(UnityEngine.Vector3 value) => MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Vector3[] buffer) => MemoryStreamStateWriter.Write(buffer);
            
        public void Write(UnityEngine.Vector4 value) => MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Vector4[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(UnityEngine.Matrix4x4 matrix) => MemoryStreamStateWriter.Write(matrix);
        public bool Write(UnityEngine.Matrix4x4[] buffer) => MemoryStreamStateWriter.Write(buffer);
            
        public void Write(UnityEngine.Color value) =>  MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Color[] buffer) => MemoryStreamStateWriter.Write(buffer);
            
        public void Write(UnityEngine.Color32 value) => MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Color32[] buffer) => MemoryStreamStateWriter.Write(buffer);

        public void Write(UnityEngine.Quaternion value) => MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Quaternion[] buffer) => MemoryStreamStateWriter.Write(buffer);
            
        public void Write(UnityEngine.Rect value) => MemoryStreamStateWriter.Write(value);
        public bool Write(UnityEngine.Rect[] buffer) => MemoryStreamStateWriter.Write(buffer);
            
        public void WriteSByte(int value) => MemoryStreamStateWriter.WriteSByte(value);
        public bool WriteSByte(int[] buffer) => MemoryStreamStateWriter.WriteSByte(buffer);

        public void WriteByte(int value) => MemoryStreamStateWriter.WriteByte(value);
        public bool WriteByte(int[] buffer) => MemoryStreamStateWriter.WriteByte(buffer);

        public void WriteInt16(int value) => MemoryStreamStateWriter.WriteInt16(value);
        public bool WriteInt16(int[] buffer) => MemoryStreamStateWriter.WriteInt16(buffer);

        public void WriteUInt16(int value) => MemoryStreamStateWriter.WriteUInt16(value);
        public bool WriteUInt16(int[] buffer) => MemoryStreamStateWriter.WriteUInt16(buffer);

        public void WriteVector2(Vector4 value) => MemoryStreamStateWriter.WriteVector2(value);
        public bool WriteVector2(Vector4[] buffer) => MemoryStreamStateWriter.WriteVector2(buffer);

        public void WriteVector3(Vector4 value) => MemoryStreamStateWriter.WriteVector3(value);
        public bool WriteVector3(Vector4[] buffer) => MemoryStreamStateWriter.WriteVector3(buffer);

        public void WriteColor(Vector4 value) => MemoryStreamStateWriter.WriteColor(value);
        public void WriteColorHDR(Color value) => MemoryStreamStateWriter.WriteColorHDR(value);
        public bool WriteColor(Vector4[] buffer) => MemoryStreamStateWriter.WriteColor(buffer);

        public void WriteRect(Vector4 value) => MemoryStreamStateWriter.WriteRect(value);
        public bool WriteRect(Vector4[] buffer) => MemoryStreamStateWriter.WriteRect(buffer);

        public void WriteQuaternion(Vector4 value) => MemoryStreamStateWriter.WriteQuaternion(value);
        public bool WriteQuaternion(Vector4[] buffer) => MemoryStreamStateWriter.WriteQuaternion(buffer);
        
        public void Write(IState state)
        {
            // The state serialises itself through this writer, so all its fields go into the same
            // region.
            state.GetState(this);
        }
    }

}
