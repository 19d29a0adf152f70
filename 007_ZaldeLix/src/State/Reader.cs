/*
 * Decodes a stream of typed, self-describing entries into C# primitives, Unity structs, strings
 * and Types, while subclasses supply raw byte access through the abstract ...Internal decoders,
 * CanRead and Position. Each entry is a header (one SaveValueType byte plus a 32-bit element
 * count, read by ReadTypeInfo) followed by its values. Typed public reads first consume and
 * compare that header, then check that enough bytes remain, then decode. ReadObjectRaw instead
 * lets the stored header choose the decoder, and Analyze walks the remaining stream into a
 * readable dump with byte totals. Every read advances one shared cursor, so entries must be read
 * back in the order they appear in the stream.
 */
using System;
using System.Text;
using ZaldeLix.Utility;
using UnityEngine;

namespace ZaldeLix.State
{
	/// <summary>
	/// Every member is virtual or abstract, so a subclass can replace how a single value type is
	/// decoded without touching the header handling around it.
	/// </summary>
	public abstract class Reader : IReader
	{
		/// <summary>
		/// Number of float elements in a Matrix4x4, read one by one in ReadMatrixInternal. The same
		/// value also serves as a 16-byte budget passed to CanRead for decimal, quaternion, rect
		/// and Vector4 array reads.
		/// </summary>
		private const int MATRIX_SIZE = 16;
		/// <summary>
		/// Byte length of one header: one byte for the SaveValueType plus four for the Int32
		/// element count, which is exactly what ReadTypeInfo consumes.
		/// </summary>
		private const int TYPE_INFO_SIZE = 5;

		/// <summary>
		/// Current offset in the underlying source. ReadObjectRaw, Analyze and
		/// ReadTypeValueToString subtract two samples of it to measure how many bytes a header or
		/// value took.
		/// </summary>
		public abstract long Position { get; }
		
		/// <summary>
		/// Reports whether at least byteCount more bytes are available. Public reads call it after
		/// the header and before decoding, so a short stream gives a logged error and a default
		/// value rather than a partial decode.
		/// </summary>
		protected abstract bool CanRead(int byteCount);

		/// <summary>
		/// Single-value reads share one shape: consume and compare the header, check the remaining
		/// length, then decode. When too few bytes remain, they log and return the type's default
		/// instead.
		/// </summary>
		public virtual bool ReadBoolean()
		{
			ReadAssertTypeInfo(SaveValueType.Bool, 1);

			if (CanRead(1)) return ReadBooleanInternal();

			LogCanReadError(typeof(bool).Name);
			return false;
		}

		/// <summary>
		/// Fills the whole array, so the stored header count is expected to equal buffer.Length.
		/// Returns false, without decoding any values, on a null buffer or when too few bytes
		/// remain.
		/// </summary>
		public virtual bool Read(bool[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Bool, buffer.Length);

			var size = 6 * Mathf.CeilToInt(buffer.Length / 8f);
			if (CanRead(size))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(bool[]).Name);
			return false;
		}

		/// <summary>
		/// Each element comes from one call to Read on a BooleanReader created for this call alone,
		/// so no unpacking state is shared between separate array reads.
		/// </summary>
		protected virtual void ReadInternal(bool[] buffer)
		{
			var reader = new BooleanReader(this);
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = reader.Read();
			}
		}

		/// <summary>
		/// Ranged variant: fills buffer[index] through buffer[index + count - 1] and returns count,
		/// or 0 on a null buffer or short stream. The caller must keep index + count within
		/// buffer.Length, because neither value is checked before the array is indexed.
		/// </summary>
		public virtual int Read(bool[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return 0;
			}
			ReadAssertTypeInfo(SaveValueType.Bool, count);

			// Flags are packed, so the byte budget rounds up: a count of 10 gives CeilToInt(1.25)
			// = 2 bytes, and a count of 0 gives 0.
			var size = Mathf.CeilToInt(count / 8f);
			if (CanRead(size))
			{
				return ReadInternal(buffer, index, count);
			}

			LogCanReadError(typeof(bool[]).Name);
			return 0;
		}

		/// <summary>
		/// Reads one packed byte per pass and unpacks up to BooleanPacker.BITS_IN_BYTE flags from
		/// it by bit position. The last byte may be only partly used, and its leftover bits are
		/// ignored.
		/// </summary>
		protected virtual int ReadInternal(bool[] buffer, int index, int count)
		{
			var read = 0;
			while (read < count)
			{
				var packed = ReadByteInternal();
				// Caps the final pass at the number of flags still wanted. With count 10 and eight
				// bits per byte, matching the count / 8 budget above, the passes take 8 flags and
				// then 2.
				var size = Mathf.Min(BooleanPacker.BITS_IN_BYTE, count - read);
				for (var i = 0; i < size; i++)
				{
					buffer[index + read + i] = BooleanPacker.Get(packed, i);
				}

				read += size;
			}
			return count;
		}
		
		public virtual byte ReadByte()
		{
			ReadAssertTypeInfo(SaveValueType.Byte, 1);

			if (CanRead(1)) return ReadByteInternal();

			LogCanReadError(typeof(byte).Name);
			return 0;
		}
		
		/// <summary>
		/// Reads bytes into an int array, each widened to the range 0..255. The header is still
		/// expected to record SaveValueType.Byte with a count equal to buffer.Length.
		/// </summary>
		public virtual bool ReadByte(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Byte, buffer.Length);

			if (CanRead(buffer.Length))
			{
				ReadByteInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(byte[]).Name);
			return false;
		}

		protected virtual void ReadByteInternal(int[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadByteInternal();
			}
		}

		/// <summary>
		/// Bytes take one byte per element, so the byte budget equals the element count.
		/// </summary>
		public virtual bool Read(byte[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Byte, buffer.Length);

			if (CanRead(buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(byte[]).Name);
			return false;
		}

		protected virtual void ReadInternal(byte[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadByteInternal();
			}
		}

		/// <summary>
		/// The header count is compared to count rather than to buffer.Length, so only the
		/// requested slice has to match what was stored.
		/// </summary>
		public virtual int Read(byte[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return 0;
			}
			ReadAssertTypeInfo(SaveValueType.Byte, count);

			if (CanRead(count))
			{
				return ReadInternal(buffer, index, count);
			}

			LogCanReadError(typeof(byte[]).Name);
			return 0;
		}

		protected virtual int ReadInternal(byte[] buffer, int index, int count)
		{
			for (var i = 0; i < count; i++)
			{
				buffer[i + index] = ReadByteInternal();
			}
			return count;
		}
		
		/// <summary>
		/// CanRead(1) is the only length check here; how many bytes a char actually occupies is
		/// decided by the subclass's ReadCharInternal.
		/// </summary>
		public virtual char ReadChar()
		{
			ReadAssertTypeInfo(SaveValueType.Char, 1);

			if (CanRead(1)) return ReadCharInternal();

			LogCanReadError(typeof(char).Name);
			return char.MinValue;
		}

		public virtual bool Read(char[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Char, buffer.Length);

			if (CanRead(buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(char[]).Name);
			return false;
		}

		public virtual int Read(char[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return 0;
			}
			ReadAssertTypeInfo(SaveValueType.Char, count);

			if (CanRead(count))
			{
				return ReadInternal(buffer, index, count);
			}

			LogCanReadError(typeof(char[]).Name);
			return 0;
		}

		/// <summary>
		/// Writes from buffer[index] onward and returns count; the caller keeps the range inside
		/// the buffer.
		/// </summary>
		protected virtual int ReadInternal(char[] buffer, int index, int count)
		{
			for (var i = 0; i < count; i++)
			{
				buffer[i + index] = ReadCharInternal();
			}
			return count;
		}
		
		public virtual void ReadInternal(char[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadCharInternal();
			}
		}
		
		/// <summary>
		/// Plain colours are stored as four Color32 bytes and widened by Unity's implicit
		/// Color32-to-Color conversion, so channels come back in 0..1 in steps of 1/255.
		/// </summary>
		public virtual Color ReadColor()
		{
			return ReadColor32();
		}

		/// <summary>
		/// HDR colours begin with a per-channel layout byte (see ReadColorHDRInternal). CanRead(1)
		/// guarantees only that byte, not the channel data that follows it.
		/// </summary>
		public virtual Color ReadColorHDR()
		{
			ReadAssertTypeInfo(SaveValueType.ColorHDR, 1);

			if (CanRead(1)) return ReadColorHDRInternal();

			LogCanReadError(typeof(Color).Name);
			return default(Color);
		}

		/// <summary>
		/// Each Color32 is widened to Color and then stored as a Vector4, so x, y, z and w hold r,
		/// g, b and a in the range 0..1.
		/// </summary>
		public virtual bool ReadColor(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Color, buffer.Length);

			if (CanRead(2 * buffer.Length))
			{
				ReadColorInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(byte[]).Name);
			return false;
		}

		public virtual bool Read(Color[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Color, buffer.Length);

			if (CanRead(2 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(byte[]).Name);
			return false;
		}

		/// <summary>
		/// Each stored Color32 is converted to Color on assignment, so a channel byte of 255
		/// becomes 1.0.
		/// </summary>
		protected virtual void ReadInternal(Color[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadColor32Internal();
			}
		}
		
		/// <summary>
		/// Uses the same SaveValueType.Color header as ReadColor, so a value stored under that type
		/// can be read back through either method.
		/// </summary>
		public virtual Color32 ReadColor32()
		{
			ReadAssertTypeInfo(SaveValueType.Color, 1);

			// Four bytes, one per channel, in the order r, g, b, a.
			if (CanRead(4)) return ReadColor32Internal();

			LogCanReadError(typeof(Color).Name);
			return default(Color);
		}

		public virtual bool Read(Color32[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Color, buffer.Length);

			if (CanRead(2 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(byte[]).Name);
			return false;
		}
		
		protected virtual void ReadInternal(Color32[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadColor32Internal();
			}
		}

		/// <summary>
		/// Layout: one info byte, then four channels. BooleanPacker.Get(info, i) flags channel i
		/// (r, g, b, a for i = 0..3). A set flag means a float follows; a clear flag means a single
		/// byte follows.
		/// </summary>
		protected virtual Color ReadColorHDRInternal()
		{
			var info = ReadByteInternal();

			var color = new Color();
			for (var i = 0; i < 4; i++)
			{
				var isFloat = BooleanPacker.Get(info, i);
				// A clear flag with a stored byte of 128 gives 128 / 255 ≈ 0.502, and dividing as
				// a double keeps 255 at exactly 1.0. Float channels are read unscaled, so values
				// above 1 are kept.
				color[i] = isFloat ? ReadSingleInternal() : (float)(ReadByteInternal() / 255d);
			}
			
			return color;
		}
		
		/// <summary>
		/// C# evaluates constructor arguments left to right, so the four bytes are consumed in r,
		/// g, b, a order.
		/// </summary>
		protected virtual Color32 ReadColor32Internal()
		{
			return new Color32(
				ReadByteInternal(),
				ReadByteInternal(),
				ReadByteInternal(),
				ReadByteInternal());
		}
		
		/// <summary>
		/// Decimal is given a 16-byte budget, using MATRIX_SIZE as the byte count.
		/// </summary>
		public virtual decimal ReadDecimal()
		{
			ReadAssertTypeInfo(SaveValueType.Decimal, 1);

			if (CanRead(MATRIX_SIZE)) return ReadDecimalInternal();

			LogCanReadError(typeof(decimal).Name);
			return decimal.Zero;
		}

		public virtual bool Read(decimal[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Decimal, buffer.Length);

			if (CanRead(MATRIX_SIZE * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(decimal[]).Name);
			return false;
		}

		protected virtual void ReadInternal(decimal[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadDecimalInternal();
			}
		}
		
		public virtual double ReadDouble()
		{
			ReadAssertTypeInfo(SaveValueType.Double, 1);

			if (CanRead(8)) return ReadDoubleInternal();

			LogCanReadError(typeof(double).Name);
			return 0;
		}

		public virtual bool Read(double[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Double, buffer.Length);

			if (CanRead(8 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(double[]).Name);
			return false;
		}

		protected virtual void ReadInternal(double[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadDoubleInternal();
			}
		}
		
		/// <summary>
		/// Int16 values are two bytes each, which is why the array reads below check 2 * length.
		/// </summary>
		public virtual short ReadInt16()
		{
			ReadAssertTypeInfo(SaveValueType.Short, 1);

			if (CanRead(2)) return ReadInt16Internal();

			LogCanReadError(typeof(short).Name);
			return 0;
		}

		/// <summary>
		/// Reads shorts widened into an int buffer, under the same Short header that Read(short[])
		/// expects.
		/// </summary>
		public virtual bool ReadInt16(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Short, buffer.Length);

			if (CanRead(2 * buffer.Length))
			{
				ReadInt16Internal(buffer);
				return true;
			}

			LogCanReadError(typeof(short[]).Name);
			return false;
		}

		protected virtual void ReadInt16Internal(int[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadInt16Internal();
			}
		}

		public virtual bool Read(short[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Short, buffer.Length);

			if (CanRead(2 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(short[]).Name);
			return false;
		}

		protected virtual void ReadInternal(short[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadInt16Internal();
			}
		}
		
		/// <summary>
		/// Int32 values are four bytes each; the array form checks 4 * length before decoding.
		/// </summary>
		public virtual int ReadInt32()
		{
			ReadAssertTypeInfo(SaveValueType.Int, 1);

			if (CanRead(4)) return ReadInt32Internal();

			LogCanReadError(typeof(int).Name);
			return 0;
		}

		public virtual bool Read(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Int, buffer.Length);

			if (CanRead(4 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(int[]).Name);
			return false;
		}

		protected virtual void ReadInternal(int[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadInt32Internal();
			}
		}

		/// <summary>
		/// Int64 values are eight bytes each; the array form checks 8 * length.
		/// </summary>
		public virtual long ReadInt64()
		{
			ReadAssertTypeInfo(SaveValueType.Long, 1);

			if (CanRead(8)) return ReadInt64Internal();

			LogCanReadError(typeof(long).Name);
			return 0;
		}

		public virtual bool Read(long[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Long, buffer.Length);

			if (CanRead(8 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(long[]).Name);
			return false;
		}

		protected virtual void ReadInternal(long[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadInt64Internal();
			}
		}
		
		/// <summary>
		/// The budget is MATRIX_SIZE floats of four bytes each, which is 64 bytes per matrix.
		/// </summary>
		public virtual Matrix4x4 ReadMatrix()
		{
			ReadAssertTypeInfo(SaveValueType.Matrix, 1);

			if (CanRead(MATRIX_SIZE * 4)) return ReadMatrixInternal();

			LogCanReadError(typeof(Matrix4x4).Name);
			return default(Matrix4x4);
		}

		public virtual bool Read(Matrix4x4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Matrix, buffer.Length);

			if (CanRead(MATRIX_SIZE * 4 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Matrix4x4[]).Name);
			return false;
		}

		protected virtual void ReadInternal(Matrix4x4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadMatrixInternal();
			}
		}

		/// <summary>
		/// Fills the 16 elements through Matrix4x4's single-index indexer in order 0..15. Unity's
		/// single index runs down the columns first, so the stream holds the matrix column by
		/// column.
		/// </summary>
		protected virtual Matrix4x4 ReadMatrixInternal()
		{
			var value = new Matrix4x4();
			for (var i = 0; i < MATRIX_SIZE; i++)
			{
				value[i] = ReadSingleInternal();
			}
			return value;
		}

		/// <summary>
		/// Four floats x, y, z, w, 16 bytes in total, read in constructor argument order.
		/// </summary>
		public virtual Quaternion ReadQuaternion()
		{
			ReadAssertTypeInfo(SaveValueType.Quaternion, 1);

			if (CanRead(MATRIX_SIZE)) return ReadQuaternionInternal();

			LogCanReadError(typeof(Quaternion).Name);
			return default(Quaternion);
		}

		/// <summary>
		/// Reads entries stored under the Quaternion header but returns each one as a Vector4
		/// through the ToVector4 extension from ZaldeLix.Utility.
		/// </summary>
		public virtual bool ReadQuaternion(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Quaternion, buffer.Length);

			if (CanRead(MATRIX_SIZE * buffer.Length))
			{
				ReadQuaternionInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Quaternion[]).Name);
			return false;
		}
		
		public virtual bool Read(Quaternion[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Quaternion, buffer.Length);

			if (CanRead(MATRIX_SIZE * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Quaternion[]).Name);
			return false;
		}
		
		protected virtual void ReadInternal(Quaternion[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadQuaternionInternal();
			}
		}

		/// <summary>
		/// Arguments are evaluated left to right, so the stream order is x, y, z, w.
		/// </summary>
		protected virtual Quaternion ReadQuaternionInternal()
		{
			return new Quaternion(
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal());
		}
		
		/// <summary>
		/// A Rect is four floats passed to Rect(x, y, width, height) in that order.
		/// </summary>
		public virtual Rect ReadRect()
		{
			ReadAssertTypeInfo(SaveValueType.Rect, 1);

			if (CanRead(MATRIX_SIZE)) return ReadRectInternal();

			LogCanReadError(typeof(Rect).Name);
			return default(Rect);
		}

		/// <summary>
		/// Reads entries stored under the Rect header and returns each one as a Vector4 through the
		/// ToVector4 extension.
		/// </summary>
		public virtual bool ReadRect(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Rect, buffer.Length);

			if (CanRead(MATRIX_SIZE * buffer.Length))
			{
				ReadRectInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Rect[]).Name);
			return false;
		}
		
		public virtual bool Read(Rect[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Rect, buffer.Length);

			if (CanRead(MATRIX_SIZE * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Rect[]).Name);
			return false;
		}
		
		protected virtual void ReadInternal(Rect[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadRectInternal();
			}
		}

		protected virtual Rect ReadRectInternal()
		{
			return new Rect(
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal());
		}
		
		/// <summary>
		/// SByte values are one byte each. The int-buffer overload below keeps the sign when
		/// widening, so a stored -5 stays -5.
		/// </summary>
		public virtual sbyte ReadSByte()
		{
			ReadAssertTypeInfo(SaveValueType.SByte, 1);

			if (CanRead(1)) return ReadSByteInternal();

			LogCanReadError(typeof(sbyte).Name);
			return 0;
		}

		public virtual bool ReadSByte(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.SByte, buffer.Length);
			
			if (CanRead(buffer.Length))
			{
				ReadSByteInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(sbyte[]).Name);
			return false;
		}

		protected virtual void ReadSByteInternal(int[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadSByteInternal();
			}
		}

		public virtual bool Read(sbyte[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.SByte, buffer.Length);
			
			if (CanRead(buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(sbyte[]).Name);
			return false;
		}

		protected virtual void ReadInternal(sbyte[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadSByteInternal();
			}
		}
		
		/// <summary>
		/// Floats are four bytes each, and the vector, quaternion, rect and matrix decoders are all
		/// built from ReadSingleInternal.
		/// </summary>
		public virtual float ReadSingle()
		{
			ReadAssertTypeInfo(SaveValueType.Float, 1);

			if (CanRead(4)) return ReadSingleInternal();

			LogCanReadError(typeof(float).Name);
			return 0;
		}

		public virtual bool Read(float[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Float, buffer.Length);

			if (CanRead(4 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(float[]).Name);
			return false;
		}

		protected virtual void ReadInternal(float[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadSingleInternal();
			}
		}
		
		/// <summary>
		/// CanRead(4) covers only the first four bytes; the remaining length of the string is left
		/// to ReadStringInternal. On a short stream this returns null without logging, unlike most
		/// other reads.
		/// </summary>
		public virtual string ReadString()
		{
			ReadAssertTypeInfo(SaveValueType.String, 1);

			if (CanRead(4)) return ReadStringInternal();

			return null;
		}

		public virtual bool Read(string[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.String, buffer.Length);

			if (CanRead(4 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(string[]).Name);
			return false;
		}
		
		/// <summary>
		/// Types are stored as a name string and resolved with Type.GetType. The same four-byte
		/// check applies, and null is returned when fewer bytes remain.
		/// </summary>
		public virtual Type ReadType()
		{
			ReadAssertTypeInfo(SaveValueType.Type, 1);

			if (CanRead(4)) return ReadTypeInternal();

			return null;
		}

		public virtual bool Read(Type[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Type, buffer.Length);

			if (CanRead(4 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Type[]).Name);
			return false;
		}
		
		/// <summary>
		/// Convenience form that discards the header and value byte counts.
		/// </summary>
		public virtual object ReadObjectRaw(out SaveValueType type, out int count)
		{
			long typeByteCount, valueByteCount;
			return ReadObjectRaw(out type, out count, out typeByteCount, out valueByteCount);
		}

		/// <summary>
		/// Reads whatever entry comes next without knowing its type in advance: the header decides
		/// type and count, and the two long outputs report how many bytes the header and the value
		/// took. If no header can be read, the outputs keep their reset values (Bool, 0, 0, 0) and
		/// null is returned.
		/// </summary>
		public virtual object ReadObjectRaw(out SaveValueType type, out int count, out long typeByteCount, out long valueByteCount)
		{
			type = SaveValueType.Bool;
			count = 0;
			typeByteCount = 0;
			valueByteCount = 0;

			// Position is sampled before and after each part, so the differences give byte sizes;
			// a header spanning 100 to 105 gives a typeByteCount of 5.
			var start = Position;
			// This check runs first so an exhausted stream returns null quietly; ReadTypeInfo
			// would log an error for the same case.
			if (!CanReadTypeInfo()) return null;
			if (!ReadTypeInfo(out type, out count)) return null;
			typeByteCount = Position - start;

			start = Position;
			// The stored count selects the shape of the result: zero or negative gives null, 1
			// gives a boxed scalar, and more gives a typed array.
			var value = ReadObjectRaw(type, count);
			valueByteCount = Position - start;
			return value;
		}

		protected virtual object ReadObjectRaw(SaveValueType type, int count)
		{
			// A count of 1 comes back as a scalar, not a one-element array, so callers must handle
			// both shapes for the same type.
			if (count < 1) return null;
			if (count > 1) return ReadObjectArrayRaw(type, count);
			return ReadObjectRaw(type);
		}
		
		/// <summary>
		/// Decodes one value with no length check and returns it boxed.
		/// </summary>
		protected virtual object ReadObjectRaw(SaveValueType type)
		{
			switch (type)
			{
				case SaveValueType.Bool: return ReadBooleanInternal();
				case SaveValueType.Byte: return ReadByteInternal();
				case SaveValueType.Char: return ReadCharInternal();
				case SaveValueType.Decimal: return ReadDecimalInternal();
				case SaveValueType.Double: return ReadDoubleInternal();
				case SaveValueType.Float: return ReadSingleInternal();
				case SaveValueType.Int: return ReadInt32Internal();
				case SaveValueType.Long: return ReadInt64Internal();
				case SaveValueType.SByte: return ReadSByteInternal();
				case SaveValueType.Short: return ReadInt16Internal();
				case SaveValueType.String: return ReadStringInternal();
				case SaveValueType.UInt: return ReadUInt32Internal();
				case SaveValueType.ULong: return ReadUInt64Internal();
				case SaveValueType.UShort: return ReadUInt16Internal();
				case SaveValueType.Vector2: return ReadVector2Internal();
				case SaveValueType.Vector3: return ReadVector3Internal();
				case SaveValueType.Vector4: return ReadVector4Internal();
				case SaveValueType.Matrix: return ReadMatrixInternal();
				case SaveValueType.Color: return ReadColor32Internal();
				case SaveValueType.ColorHDR: return ReadColorHDRInternal();
				case SaveValueType.Quaternion: return ReadQuaternionInternal();
				case SaveValueType.Rect: return ReadRectInternal();
				case SaveValueType.Type: return ReadTypeInternal();
			}

			// An unrecognised type byte logs an error and returns null without consuming anything,
			// leaving the cursor at the start of the value.
			Debug.LogErrorFormat("Unknwon SaveValueType: {0}", type);
			return null;
		}

		/// <summary>
		/// Builds an array of the stored type. The CanRead check below is only a lower bound, since
		/// most element types need more than one byte each.
		/// </summary>
		protected virtual object ReadObjectArrayRaw(SaveValueType type, int count)
		{
			if (count < 1) return null;

			// For Bool the lower bound counts packed bytes (a count of 20 gives CeilToInt(2.5) =
			// 3); every other type counts one byte per element.
			var minimumSize = type == SaveValueType.Bool ? Mathf.CeilToInt(count / 8f) : count;
			if (!CanRead(minimumSize))
			{
				LogCanReadError(type.ToString());
				return null;
			}
			
			switch (type)
			{
				case SaveValueType.Bool:
					var boolArray = new bool[count];
					ReadInternal(boolArray);
					return boolArray;
				case SaveValueType.Byte:
					var byteArray = new byte[count];
					ReadInternal(byteArray);
					return byteArray;
				case SaveValueType.Char:
					var charArray = new char[count];
					ReadInternal(charArray);
					return charArray;
				case SaveValueType.Decimal:
					var decimalArray = new decimal[count];
					ReadInternal(decimalArray);
					return decimalArray;
				case SaveValueType.Double:
					var doubleArray = new double[count];
					ReadInternal(doubleArray);
					return doubleArray;
				case SaveValueType.Float:
					var floatArray = new float[count];
					ReadInternal(floatArray);
					return floatArray;
				case SaveValueType.Int:
					var intArray = new int[count];
					ReadInternal(intArray);
					return intArray;
				case SaveValueType.Long:
					var longArray = new long[count];
					ReadInternal(longArray);
					return longArray;
				case SaveValueType.SByte:
					var sbyteArray = new sbyte[count];
					ReadInternal(sbyteArray);
					return sbyteArray;
				case SaveValueType.Short:
					var shortArray = new short[count];
					ReadInternal(shortArray);
					return shortArray;
				case SaveValueType.String:
					var stringArray = new string[count];
					ReadInternal(stringArray);
					return stringArray;
				case SaveValueType.UInt:
					var uintArray = new uint[count];
					ReadInternal(uintArray);
					return uintArray;
				case SaveValueType.ULong:
					var ulongArray = new ulong[count];
					ReadInternal(ulongArray);
					return ulongArray;
				case SaveValueType.UShort:
					var ushortArray = new ushort[count];
					ReadInternal(ushortArray);
					return ushortArray;
				case SaveValueType.Vector2:
					var vector2Array = new Vector2[count];
					ReadInternal(vector2Array);
					return vector2Array;
				case SaveValueType.Vector3:
					var vector3Array = new Vector3[count];
					ReadInternal(vector3Array);
					return vector3Array;
				case SaveValueType.Vector4:
					var vector4Array = new Vector4[count];
					ReadInternal(vector4Array);
					return vector4Array;
				case SaveValueType.Matrix:
					var matrixArray = new Matrix4x4[count];
					ReadInternal(matrixArray);
					return matrixArray;
				// Color entries come back as Color[] rather than Color32[], decoded from Color32
				// bytes and widened to 0..1.
				case SaveValueType.Color:
					var color32Array = new Color[count];
					ReadInternal(color32Array);
					return color32Array;
				// HDR colours have no array helper, so each element's info byte and channels are
				// read in turn.
				case SaveValueType.ColorHDR:
					var colorHDRArray = new Color[count];
					for (var i = 0; i < count; i++) colorHDRArray[i] = ReadColorHDRInternal();
					return colorHDRArray;
				case SaveValueType.Quaternion:
					var quaternionArray = new Quaternion[count];
					ReadInternal(quaternionArray);
					return quaternionArray;
				case SaveValueType.Rect:
					var rectArray = new Rect[count];
					ReadInternal(rectArray);
					return rectArray;
				case SaveValueType.Type:
					var typeArray = new Type[count];
					ReadInternal(typeArray);
					return typeArray;
			}

			// Reached only for a type byte outside the switch, after the length check has passed
			// and before anything is consumed.
			Debug.LogErrorFormat("Unknown SaveValueType: {0}", type);
			return null;
		}
		
		protected virtual void ReadInternal(string[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadStringInternal();
			}
		}

		/// <summary>
		/// UInt16 reads mirror the Int16 ones at two bytes per value.
		/// </summary>
		public virtual ushort ReadUInt16()
		{
			ReadAssertTypeInfo(SaveValueType.UShort, 1);

			if (CanRead(2)) return ReadUInt16Internal();

			LogCanReadError(typeof(ushort).Name);
			return 0;
		}

		/// <summary>
		/// Unsigned shorts are widened into ints, keeping their values in the range 0..65535.
		/// </summary>
		public virtual bool ReadUInt16(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.UShort, buffer.Length);
			
			if (CanRead(2 * buffer.Length))
			{
				ReadUInt16Internal(buffer);
				return true;
			}

			LogCanReadError(typeof(ushort[]).Name);
			return false;
		}

		protected virtual void ReadUInt16Internal(int[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadUInt16Internal();
			}
		}

		public virtual bool Read(ushort[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.UShort, buffer.Length);
			
			if (CanRead(2 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(ushort[]).Name);
			return false;
		}

		protected virtual void ReadInternal(ushort[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadUInt16Internal();
			}
		}
		
		/// <summary>
		/// UInt32 values are four bytes each; the array form checks 4 * length.
		/// </summary>
		public virtual uint ReadUInt32()
		{
			ReadAssertTypeInfo(SaveValueType.UInt, 1);

			if (CanRead(4)) return ReadUInt32Internal();

			LogCanReadError(typeof(uint).Name);
			return 0;
		}

		public virtual bool Read(uint[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.UInt, buffer.Length);
			
			if (CanRead(4 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(uint[]).Name);
			return false;
		}

		protected virtual void ReadInternal(uint[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadUInt32Internal();
			}
		}
		
		/// <summary>
		/// UInt64 values are eight bytes each; the array form checks 8 * length.
		/// </summary>
		public virtual ulong ReadUInt64()
		{
			ReadAssertTypeInfo(SaveValueType.ULong, 1);

			if (CanRead(8)) return ReadUInt64Internal();

			LogCanReadError(typeof(ulong).Name);
			return 0;
		}

		public virtual bool Read(ulong[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.ULong, buffer.Length);
			
			if (CanRead(8 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(ulong[]).Name);
			return false;
		}

		protected virtual void ReadInternal(ulong[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadUInt64Internal();
			}
		}
		
		/// <summary>
		/// A Vector2 is two floats, so 8 bytes per value.
		/// </summary>
		public virtual Vector2 ReadVector2()
		{
			ReadAssertTypeInfo(SaveValueType.Vector2, 1);

			if (CanRead(8)) return ReadVector2Internal();

			LogCanReadError(typeof(Vector2).Name);
			return default(Vector2);
		}

		/// <summary>
		/// Each Vector2 is stored into a Vector4 through Unity's implicit conversion, which sets z
		/// and w to 0.
		/// </summary>
		public virtual bool ReadVector2(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Vector2, buffer.Length);

			if (CanRead(8 * buffer.Length))
			{
				ReadVector2Internal(buffer);
				return true;
			}

			LogCanReadError(typeof(Vector2[]).Name);
			return false;
		}
		
		public virtual bool Read(Vector2[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Vector2, buffer.Length);

			if (CanRead(8 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Vector2[]).Name);
			return false;
		}
		
		protected virtual void ReadInternal(Vector2[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadVector2Internal();
			}
		}

		protected virtual Vector2 ReadVector2Internal()
		{
			return new Vector2(
				ReadSingleInternal(),
				ReadSingleInternal());
		}
		
		public virtual Vector3 ReadVector3()
		{
			ReadAssertTypeInfo(SaveValueType.Vector3, 1);

			if (CanRead(12)) return ReadVector3Internal();

			LogCanReadError(typeof(Vector3).Name);
			return default(Vector3);
		}

		/// <summary>
		/// Each Vector3 is stored into a Vector4 through the implicit conversion, which sets w to
		/// 0.
		/// </summary>
		public virtual bool ReadVector3(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Vector3, buffer.Length);

			if (CanRead(12 * buffer.Length))
			{
				ReadVector3Internal(buffer);
				return true;
			}

			LogCanReadError(typeof(Vector3[]).Name);
			return false;
		}
		
		protected virtual Vector3 ReadVector3Internal()
		{
			return new Vector3(
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal());
		}
		
		public virtual bool Read(Vector3[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Vector3, buffer.Length);

			if (CanRead(12 * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Vector3[]).Name);
			return false;
		}
		
		protected virtual void ReadInternal(Vector3[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadVector3Internal();
			}
		}

		/// <summary>
		/// A Vector4 is four floats. The literal 16 here and MATRIX_SIZE in Read(Vector4[]) are the
		/// same 16-byte count.
		/// </summary>
		public virtual Vector4 ReadVector4()
		{
			ReadAssertTypeInfo(SaveValueType.Vector4, 1);

			if (CanRead(16)) return ReadVector4Internal();

			LogCanReadError(typeof(Vector4).Name);
			return default(Vector4);
		}

		protected virtual Vector4 ReadVector4Internal()
		{
			return new Vector4(
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal(),
				ReadSingleInternal());
		}
		
		public virtual bool Read(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			ReadAssertTypeInfo(SaveValueType.Vector4, buffer.Length);

			if (CanRead(MATRIX_SIZE * buffer.Length))
			{
				ReadInternal(buffer);
				return true;
			}

			LogCanReadError(typeof(Vector4[]).Name);
			return false;
		}
		
		/// <summary>
		/// Each Vector2 is widened on assignment, so z and w of every element end up 0.
		/// </summary>
		protected virtual void ReadVector2Internal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadVector2Internal();
			}
		}
		protected virtual void ReadVector3Internal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadVector3Internal();
			}
		}

		/// <summary>
		/// Each Color32 is widened to Color and then to Vector4, so the components land in 0..1.
		/// </summary>
		protected virtual void ReadColorInternal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = (Color)ReadColor32Internal();
			}
		}
		
		/// <summary>
		/// Each Rect's x, y, width and height are packed into a Vector4 by the ToVector4 extension.
		/// </summary>
		protected virtual void ReadRectInternal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadRectInternal().ToVector4();
			}
		}
		
		protected virtual void ReadQuaternionInternal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadQuaternionInternal().ToVector4();
			}
		}

		protected virtual void ReadInternal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadVector4Internal();
			}
		}

		/// <summary>
		/// Type.GetType resolves a name that is not assembly-qualified only against the calling
		/// assembly and the core library, and it returns null when no type matches.
		/// </summary>
		protected virtual Type ReadTypeInternal()
		{
			return Type.GetType(ReadStringInternal());
		}

		protected virtual void ReadInternal(Type[] buffer)
		{
			for (var i = 0; i < buffer.Length; i++)
			{
				buffer[i] = ReadTypeInternal();
			}
		}

		/// <summary>
		/// Consumes the next header and compares it with the type and count the caller is about to
		/// read. On a mismatch it logs each difference and then consumes count values of the
		/// expected type, not of the stored type. If no header can be read, it returns false
		/// without skipping anything.
		/// </summary>
		protected virtual bool ReadAssertTypeInfo(SaveValueType type, int count)
		{
			SaveValueType infoType;
			int infoCount;
			if (!ReadTypeInfo(out infoType, out infoCount)) return false;

			var assert = true;
			if (infoType != type)
			{
				LogError("Type is wrong. Expected {0} Got {1}", type, infoType);
				assert = false;
			}
			if (infoCount != count)
			{
				LogError("Count is wrong. Expected {0} Got {1}", count, infoCount);
				assert = false;
			}

			if (!assert) SkipByValueType(type, count);
			
			return assert;
		}

		/// <summary>
		/// Bool values are skipped through a BooleanReader, the same path ReadInternal(bool[])
		/// uses, so the span consumed matches that of an array read. Every other type is decoded
		/// value by value and discarded.
		/// </summary>
		private void SkipByValueType(SaveValueType type, int count)
		{
			if (type == SaveValueType.Bool)
			{
				var reader = new BooleanReader(this);
				for (var i = 0; i < count; i++)
				{
					reader.Read();
				}
				return;
			}

			for (var i = 0; i < count; i++)
			{
				ReadByValueType(type);
			}
		}

		/// <summary>
		/// Same dispatch as ReadObjectRaw(SaveValueType), but silent on unknown types.
		/// </summary>
		private object ReadByValueType(SaveValueType type)
		{
			switch (type)
			{
				case SaveValueType.Bool: return ReadBooleanInternal();
				case SaveValueType.Byte: return ReadByteInternal();
				case SaveValueType.Char: return ReadCharInternal();
				case SaveValueType.Decimal: return ReadDecimalInternal();
				case SaveValueType.Double: return ReadDoubleInternal();
				case SaveValueType.Float: return ReadSingleInternal();
				case SaveValueType.Int: return ReadInt32Internal();
				case SaveValueType.Long: return ReadInt64Internal();
				case SaveValueType.SByte: return ReadSByteInternal();
				case SaveValueType.Short: return ReadInt16Internal();
				case SaveValueType.String: return ReadStringInternal();
				case SaveValueType.UInt: return ReadUInt32Internal();
				case SaveValueType.ULong: return ReadUInt64Internal();
				case SaveValueType.UShort: return ReadUInt16Internal();
				case SaveValueType.Vector2: return ReadVector2Internal();
				case SaveValueType.Vector3: return ReadVector3Internal();
				case SaveValueType.Vector4: return ReadVector4Internal();
				case SaveValueType.Matrix: return ReadMatrixInternal();
				case SaveValueType.Color: return ReadColor32Internal();
				case SaveValueType.ColorHDR: return ReadColorHDRInternal();
				case SaveValueType.Quaternion: return ReadQuaternionInternal();
				case SaveValueType.Rect: return ReadRectInternal();
				case SaveValueType.Type: return ReadTypeInternal();
				// An unknown type logs nothing and consumes nothing, so the skip loop above leaves
				// the cursor where it was for that type.
				default: return null;
			}
		}

		/// <summary>
		/// Dumps every remaining entry, one line for each scalar and a block for each array, then
		/// appends totals for header bytes, value bytes and all bytes with their shares of the
		/// whole. It consumes the stream, so Position ends after the last entry it could parse.
		/// </summary>
		public virtual string Analyze()
		{
			long typeByteCount = 0;
			long valueByteCount = 0;

			var start = Position;
			var sb = new StringBuilder();
			while (CanReadTypeInfo())
			{
				sb.AppendLine(ReadTypeValueToString(ref typeByteCount, ref valueByteCount));
			}
			// Runs once more after the loop. With no header left, this appends the End of Stream
			// line that marks where parsing stopped.
			sb.AppendLine(ReadTypeValueToString(ref typeByteCount, ref valueByteCount));
			var bytesCount = Position - start;

			// Shares are fractions of bytesCount shown with P0: 40 header bytes out of 200 print
			// as about 20 percent. The total line always passes 1, which prints as 100 percent.
			sb.AppendFormat("\n\n{0:0000} ({1:P0})\tbytes from types\n{2:0000} ({3:P0})\tbytes from values\n{4:0000} ({5:P0})\tbytes total",
				typeByteCount, typeByteCount / (double)bytesCount,
				valueByteCount, valueByteCount / (double)bytesCount,
				bytesCount, 1);
			
			return sb.ToString();
		}

		/// <summary>
		/// Formats one entry and adds its header and value sizes to the caller's running totals.
		/// </summary>
		protected virtual string ReadTypeValueToString(ref long typeByteCount, ref long valueByteCount)
		{
			var start = Position;
			// Both early returns produce the same End of Stream text, whether the header was
			// missing or could not be read.
			if (!CanReadTypeInfo()) return string.Format("[{0:0000}]\t\tEnd of Stream", Position);
			SaveValueType type;
			int count;
			if (!ReadTypeInfo(out type, out count)) return string.Format("[{0:0000}]\t\tEnd of Stream", Position);
			var end = Position;
			
			typeByteCount += (end - start);

			// A single value gets one line showing the header's start and end offsets, such as
			// [0100:0105] followed by the type name and the value.
			if (count == 1)
			{
				var singleValStr = string.Format("[{0:0000}:{1:0000}]\t{2} : {3}", start, end, type.ToString(), ReadValueToString(type));
				valueByteCount += Position - end;
				return singleValStr;
			}

			// Arrays get a header line with the element count, then one indented line per element,
			// each prefixed with that element's own start offset.
			var sb = new StringBuilder();
			sb.AppendFormat("[{0:0000}]\t\t{1} ({2}) :", start, type.ToString(), count);
			for (var i = 0; i < count; i++)
			{
				var itemStart = Position;
				var itemValueStr = ReadValueToString(type);
				sb.AppendFormat("\n[{0:0000}]\t\t  {1}", itemStart, itemValueStr);
			}
			valueByteCount += Position - end;
			return sb.ToString();
		}

		/// <summary>
		/// Decodes one value of the given type and renders it for the dump. None of these formats
		/// are parsed back anywhere in this class.
		/// </summary>
		protected virtual string ReadValueToString(SaveValueType type)
		{
			switch (type)
			{
				case SaveValueType.Bool:
					return ReadBooleanInternal() ? "TRUE" : "FALSE";
				case SaveValueType.Byte:
					var byteVal = ReadByteInternal();
					// Shows the value in decimal and then as 8-digit binary, so 5 prints as 005
					// [00000101].
					return string.Format("{0:000} [{1}]", byteVal, Convert.ToString(byteVal, 2).PadLeft(8, '0'));
				case SaveValueType.Char:
					var charVal = ReadCharInternal();
					// A char is not IFormattable, so the 000 format has no effect: 'A' prints as A
					// [65], the character followed by its code.
					return string.Format("{0:000} [{1}]", charVal, (int)charVal);
				case SaveValueType.Decimal:
					return string.Format("{0:0.00000000}", ReadDecimalInternal());
				case SaveValueType.Double:
					return string.Format("{0:0.00000000}", ReadDoubleInternal());
				case SaveValueType.Float:
					return string.Format("{0:0.00000000}", ReadSingleInternal());
				case SaveValueType.Int:
					return string.Format("{0}", ReadInt32Internal());
				case SaveValueType.Long:
					return string.Format("{0}", ReadInt64Internal());
				case SaveValueType.SByte:
					var sbyteVal = ReadSByteInternal();
					// The sign is always shown with three digits: 7 prints as +007, -5 as -005,
					// and 0 as +000.
					return string.Format("{0:+000;-000}", sbyteVal);
				case SaveValueType.Short:
					return string.Format("{0}", ReadInt16Internal());
				case SaveValueType.String:
					return ReadStringInternal();
				case SaveValueType.UInt:
					return string.Format("{0}", ReadUInt32Internal());
				case SaveValueType.ULong:
					return string.Format("{0}", ReadUInt64Internal());
				case SaveValueType.UShort:
					return string.Format("{0}", ReadUInt16Internal());
				case SaveValueType.Vector2:
					var vec2 = ReadVector2Internal();
					return string.Format("(x:{0:0.0000}, y:{1:0.0000})", vec2.x, vec2.y);
				case SaveValueType.Vector3:
					var vec3 = ReadVector3Internal();
					return string.Format("(x:{0:0.0000}, y:{1:0.0000}, z:{2:0.0000})", vec3.x, vec3.y, vec3.z);
				case SaveValueType.Vector4:
					var vec4 = ReadVector4Internal();
					return string.Format("(x:{0:0.0000}, y:{1:0.0000}, z:{2:0.0000}, w:{3:0.0000})", vec4.x, vec4.y, vec4.z, vec4.w);
				case SaveValueType.Matrix:
					var matrix = ReadMatrixInternal();
					// Only m00, m01 and m02 are printed; the other 13 entries are still consumed
					// by ReadMatrixInternal.
					return string.Format("(m00={0:0.0000}, m01={1:0.0000}, m02={2:0.0000} ...)", matrix.m00, matrix.m01, matrix.m02);
				case SaveValueType.Color:
					// Converting to Color makes both colour kinds print as 0..1 floats, so a
					// stored byte of 255 prints as 1.000.
					var color32 = (Color)ReadColor32Internal();
					return string.Format("(r:{0:0.000}, g:{1:0.000}, b:{2:0.000}, a:{3:0.000})", color32.r, color32.g, color32.b, color32.a);
				case SaveValueType.ColorHDR:
					var color = ReadColorHDRInternal();
					return string.Format("(r:{0:0.000}, g:{1:0.000}, b:{2:0.000}, a:{3:0.000})", color.r, color.g, color.b, color.a);
				case SaveValueType.Quaternion:
					var quaternion = ReadQuaternionInternal();
					// Shown as Euler angles in degrees from Quaternion.eulerAngles, not as the raw
					// x, y, z, w read from the stream.
					var euler = quaternion.eulerAngles;
					return string.Format("(x:{0:0.0000}, y:{1:0.0000}, z:{2:0.0000})", euler.x, euler.y, euler.z);
				case SaveValueType.Rect:
					var rect = ReadRectInternal();
					return string.Format("(x:{0:0.00}, y:{1:0.00}, width:{2:0.00}, height:{3:0.00})", rect.xMin, rect.yMin, rect.width, rect.height);
				case SaveValueType.Type:
					return ReadTypeInternal().FullName;
				default:
					Debug.LogErrorFormat("Type {0} is not supported for analyzing", type);		
					break;
			}
			// Reached only from the unsupported-type branch, which consumes nothing.
			return string.Empty;
		}
		
		/// <summary>
		/// True when a full five-byte header remains. Analyze and ReadObjectRaw use it to stop
		/// without logging.
		/// </summary>
		protected virtual bool CanReadTypeInfo()
		{
			return CanRead(TYPE_INFO_SIZE);
		}

		/// <summary>
		/// Reads the next header. When five bytes are not available, it logs, returns false and
		/// leaves type as Bool and count as 0, so callers always get defined outputs.
		/// </summary>
		public virtual bool ReadTypeInfo(out SaveValueType type, out int count)
		{
			type = SaveValueType.Bool;
			count = 0;
			if (!CanReadTypeInfo())
			{
				LogError("Cannot read size of type info");
				return false;
			}

			// The type byte comes first and the count second. Any byte value is cast to the enum
			// as it is, and values outside the known cases are caught only later by the dispatch
			// switches.
			type = (SaveValueType)ReadByteInternal();
			count = ReadInt32Internal();
			return true;
		}

		/// <summary>
		/// Used by every array read when the caller passes a null buffer; the method then returns
		/// false or 0.
		/// </summary>
		protected void LogNullBufferError()
		{
			LogError("Buffer can not be null");
		}

		/// <summary>
		/// The item text is a CLR type name or SaveValueType name, so the log shows which value
		/// kind ran out of bytes.
		/// </summary>
		protected void LogCanReadError(string item)
		{
			LogError("Can not read size of {0}", item);
		}

		/// <summary>
		/// Prefixes each message with the runtime class name in brackets, so errors show which
		/// subclass produced them. Arguments go through string.Format, so literal braces in a
		/// format string must be doubled.
		/// </summary>
		protected virtual void LogError(string format, params object[] args)
		{
			Debug.LogErrorFormat("[{0}] {1}", GetType().Name, string.Format(format, args));
		}
		
		/// <summary>
		/// Each primitive decoder consumes one value at the current position. Everything above is
		/// built from these, so their byte widths define the stream format that the CanRead budgets
		/// assume.
		/// </summary>
		protected abstract bool ReadBooleanInternal();
		protected abstract byte ReadByteInternal();
		protected abstract char ReadCharInternal();
		protected abstract decimal ReadDecimalInternal();
		protected abstract double ReadDoubleInternal();
		protected abstract short ReadInt16Internal();
		protected abstract int ReadInt32Internal();
		protected abstract long ReadInt64Internal();
		protected abstract sbyte ReadSByteInternal();
		protected abstract float ReadSingleInternal();
		protected abstract string ReadStringInternal();
		protected abstract ushort ReadUInt16Internal();
		protected abstract uint ReadUInt32Internal();
		protected abstract ulong ReadUInt64Internal();
	}
}
