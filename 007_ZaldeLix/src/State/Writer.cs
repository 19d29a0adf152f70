/*
 * Serializes values as a sequence of records, each made of a header from WriteTypeInfo followed by
 * a payload. The header is one byte holding the SaveValueType and then an int count. Public Write
 * overloads write the header and then call protected WriteInternal methods, which break compound
 * Unity types into floats, bytes or other primitives. Only the primitive WriteInternal overloads
 * are abstract, so a subclass decides the real encoding and destination. Array overloads write one
 * header for the whole array and no per-element headers. WriteObjectRaw lets a caller choose the
 * record type at runtime from a SaveValueType and a boxed value.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;

namespace ZaldeLix.State
{
	/// <summary>
	/// Subclasses must implement the fourteen primitive WriteInternal overloads and Position; every
	/// other method here ends in those.
	/// </summary>
	public abstract class Writer : IWriter
	{
		/// <summary>
		/// A single value gets a header with count 1 and then the value itself; every scalar Write
		/// below follows this pattern.
		/// </summary>
		public virtual void Write(uint value)
		{
			WriteTypeInfo(SaveValueType.UInt, 1);
			WriteInternal(value);
		}

		/// <summary>
		/// A null buffer logs an error, writes nothing and returns false. An empty array still
		/// writes a header with count 0 and no payload.
		/// </summary>
		public virtual bool Write(uint[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.UInt, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		/// <summary>
		/// Elements go back to back with no header of their own, so a reader relies on the count
		/// already written in the record header.
		/// </summary>
		protected virtual void WriteInternal(uint[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(string value)
		{
			WriteTypeInfo(SaveValueType.String, 1);
			WriteInternal(value);
		}

		public virtual bool Write(string[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.String, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(string[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		public virtual void Write(sbyte value)
		{
			WriteTypeInfo(SaveValueType.SByte, 1);
			WriteInternal(value);
		}

		/// <summary>
		/// Same layout as the other array writers, with the element loop written inline.
		/// </summary>
		public virtual bool Write(sbyte[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.SByte, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
			return true;
		}

		public virtual void Write(int value)
		{
			WriteTypeInfo(SaveValueType.Int, 1);
			WriteInternal(value);
		}

		public virtual bool Write(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Int, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(int[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(decimal value)
		{
			WriteTypeInfo(SaveValueType.Decimal, 1);
			WriteInternal(value);
		}

		public virtual bool Write(decimal[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Decimal, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(decimal[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(byte value)
		{
			WriteTypeInfo(SaveValueType.Byte, 1);
			WriteInternal(value);
		}

		public virtual bool Write(byte[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Byte, buffer.Length);
			WriteInternal(buffer);
			return true;
		}
		/// <summary>
		/// The header records count, not buffer.Length, and only elements index through
		/// index+count-1 are written. Nothing checks that range here: if it runs past the array,
		/// the loop throws partway through, after the header is already out.
		/// </summary>
		public virtual bool Write(byte[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Byte, count);
			WriteInternal(buffer, index, count);
			return true;
		}

		/// <summary>
		/// A count below 1 writes nothing, not even a header. Count 1 treats value as a boxed
		/// scalar, and any larger count treats it as an array of the matching element type. For
		/// example, (Int, 3, new int[3]) writes header Int/3 and then three ints. The count is
		/// never compared with the array's length. A wrong runtime type raises a cast error, which
		/// is caught and logged after the header has already been written.
		/// </summary>
		public virtual void WriteObjectRaw(SaveValueType type, int count, object value)
		{
			if (count < 1) return;
			WriteTypeInfo(type, count);
			try
			{
				if (count < 2)
					WriteObjectRaw(type, value);
				else
					WriteObjectArrayRaw(type, value);
			}
			catch (Exception e)
			{
				LogError("Could not write value as {0}: {1}", type, e.Message);
			}
		}
		/// <summary>
		/// ColorHDR arrays write each element in the HDR format. Type arrays write each element's
		/// name without a nested header.
		/// </summary>
		protected virtual void WriteObjectArrayRaw(SaveValueType type, object value)
		{
			switch (type)
			{
				case SaveValueType.Bool: WriteInternal((bool[])value); break;
				case SaveValueType.Byte: WriteInternal((byte[])value); break;
				case SaveValueType.Char: WriteInternal((char[])value); break;
				case SaveValueType.Decimal: WriteInternal((decimal[])value); break;
				case SaveValueType.Double: WriteInternal((double[])value); break;
				case SaveValueType.Float: WriteInternal((float[])value); break;
				case SaveValueType.Int: WriteInternal((int[])value); break;
				case SaveValueType.Long: WriteInternal((long[])value); break;
				case SaveValueType.SByte: WriteInternal((sbyte[])value); break;
				case SaveValueType.Short: WriteInternal((short[])value); break;
				case SaveValueType.String: WriteInternal((string[])value); break;
				case SaveValueType.UInt: WriteInternal((uint[])value); break;
				case SaveValueType.ULong: WriteInternal((ulong[])value); break;
				case SaveValueType.UShort: WriteInternal((ushort[])value); break;
				case SaveValueType.Vector2: WriteInternal((Vector2[])value); break;
				case SaveValueType.Vector3: WriteInternal((Vector3[])value); break;
				case SaveValueType.Vector4: WriteInternal((Vector4[])value); break;
				case SaveValueType.Matrix: WriteInternal((Matrix4x4[])value); break;
				// Color records expect Color32 elements; an array of Color fails the cast and,
				// when reached through WriteObjectRaw, is reported by its catch.
				case SaveValueType.Color: WriteInternal((Color32[])value); break;
				case SaveValueType.ColorHDR: foreach (var c in (Color[])value) WriteInternal(c); break;
				case SaveValueType.Quaternion: WriteInternal((Quaternion[])value); break;
				case SaveValueType.Rect: WriteInternal((Rect[])value); break;
				// Each element's name is written without a header of its own.
				case SaveValueType.Type: foreach (var t in (Type[])value) WriteInternal(t); break;

				default: Debug.LogErrorFormat("Unknwon SaveValueType: {0}", type); break;
			}
		}
		/// <summary>
		/// Unboxing needs the exact type: a boxed int passed as Long, or a boxed Color passed as
		/// Color, throws instead of converting.
		/// </summary>
		protected virtual void WriteObjectRaw(SaveValueType type, object value)
		{
			switch (type)
			{
				case SaveValueType.Bool: WriteInternal((bool)value); break;
				case SaveValueType.Byte: WriteInternal((byte)value); break;
				case SaveValueType.Char: WriteInternal((char)value); break;
				case SaveValueType.Decimal: WriteInternal((decimal)value); break;
				case SaveValueType.Double: WriteInternal((double)value); break;
				case SaveValueType.Float: WriteInternal((float)value); break;
				case SaveValueType.Int: WriteInternal((int)value); break;
				case SaveValueType.Long: WriteInternal((long)value); break;
				case SaveValueType.SByte: WriteInternal((sbyte)value); break;
				case SaveValueType.Short: WriteInternal((short)value); break;
				case SaveValueType.String: WriteInternal((string)value); break;
				case SaveValueType.UInt: WriteInternal((uint)value); break;
				case SaveValueType.ULong: WriteInternal((ulong)value); break;
				case SaveValueType.UShort: WriteInternal((ushort)value); break;
				case SaveValueType.Vector2: WriteInternal((Vector2)value); break;
				case SaveValueType.Vector3: WriteInternal((Vector3)value); break;
				case SaveValueType.Vector4: WriteInternal((Vector4)value); break;
				case SaveValueType.Matrix: WriteInternal((Matrix4x4)value); break;
				case SaveValueType.Color: WriteInternal((Color32)value); break;
				case SaveValueType.ColorHDR: WriteInternal((Color)value); break;
				case SaveValueType.Quaternion: WriteInternal((Quaternion)value); break;
				case SaveValueType.Rect: WriteInternal((Rect)value); break;
				case SaveValueType.Type: WriteInternal((Type)value); break;

				default: Debug.LogErrorFormat("Unknwon SaveValueType: {0}", type); break;
			}
		}

		protected virtual void WriteInternal(byte[] buffer, int index, int count)
		{
			for (var i = 0; i < count; ++i)
				WriteInternal(buffer[index + i]);
		}
		protected virtual void WriteInternal(byte[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		/// <summary>
		/// A lone bool goes straight to the abstract bool writer, not through BooleanWriter.
		/// </summary>
		public virtual void Write(bool value)
		{
			WriteTypeInfo(SaveValueType.Bool, 1);
			WriteInternal(value);
		}

		public virtual bool Write(bool[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}

			WriteTypeInfo(SaveValueType.Bool, buffer.Length);

			WriteInternal(buffer);
			return true;
		}

		/// <summary>
		/// A BooleanWriter built over this writer receives each flag in order and is closed after
		/// the last one. The ranged overload below packs its bits itself instead.
		/// </summary>
		protected virtual void WriteInternal(bool[] buffer)
		{
			var writer = new BooleanWriter(this);
			for (var i = 0; i < buffer.Length; ++i)
				writer.Write(buffer[i]);
			writer.Close();
		}

		public virtual bool Write(bool[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Bool, count);

			WriteInternal(buffer, index, count);
			return true;
		}
		/// <summary>
		/// Packs flags into bytes, at most BooleanPacker.BITS_IN_BYTE per byte, putting flag
		/// progress+i in slot i. The header holds the number of flags, not bytes, so a reader must
		/// derive the byte count. If BITS_IN_BYTE is 8, a count of 10 writes two bytes, and the
		/// second one starts from 0 and holds the last 2 flags.
		/// </summary>
		protected virtual void WriteInternal(bool[] buffer, int index, int count)
		{
			var progress = 0;
			while (progress < count)
			{
				byte value = 0;
				int flagsInByte = Mathf.Min(BooleanPacker.BITS_IN_BYTE, count - progress);

				for (var i = 0; i < flagsInByte; i++)
					value = BooleanPacker.Set(value, i, buffer[index + progress + i]);

				WriteInternal(value);

				progress += flagsInByte;
			}
		}

		public virtual void Write(short value)
		{
			WriteTypeInfo(SaveValueType.Short, 1);
			WriteInternal(value);
		}

		public virtual bool Write(short[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Short, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
			return true;
		}

		public virtual void Write(Vector2 value)
		{
			WriteTypeInfo(SaveValueType.Vector2, 1);
			WriteInternal(value);
		}

		public virtual bool Write(Vector2[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Vector2, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Vector2[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		/// <summary>
		/// Writes the components as floats in x, y order; the Vector3, Vector4 and Quaternion
		/// writers below use the same component order.
		/// </summary>
		protected virtual void WriteInternal(Vector2 value)
		{
			WriteInternal(value.x);
			WriteInternal(value.y);
		}

		public virtual void Write(Vector3 value)
		{
			WriteTypeInfo(SaveValueType.Vector3, 1);
			WriteInternal(value);
		}

		public virtual bool Write(Vector3[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Vector3, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Vector3[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		protected virtual void WriteInternal(Vector3 value)
		{
			WriteInternal(value.x);
			WriteInternal(value.y);
			WriteInternal(value.z);
		}

		public virtual void Write(Vector4 value)
		{
			WriteTypeInfo(SaveValueType.Vector4, 1);
			WriteInternal(value);
		}

		public virtual bool Write(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Vector4, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Vector4[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		protected virtual void WriteInternal(Vector4 value)
		{
			WriteInternal(value.x);
			WriteInternal(value.y);
			WriteInternal(value.z);
			WriteInternal(value.w);
		}
		/// <summary>
		/// Goes through Color32, so each channel becomes a byte and the record type is Color. The
		/// conversion clamps channels to 0..1, and WriteColorHDR is the path that keeps larger
		/// values.
		/// </summary>
		public virtual void Write(Color value)
		{
			Write((Color32)value);
		}

		/// <summary>
		/// The record type is ColorHDR, and the payload uses the mixed byte/float encoding below.
		/// </summary>
		public virtual void WriteColorHDR(Color value)
		{
			WriteTypeInfo(SaveValueType.ColorHDR, 1);
			WriteInternal(value);
		}

		/// <summary>
		/// BooleanPacker slots 0 to 3 of the header byte mark which of r, g, b, a are above 1.
		/// Marked channels are written as floats, and the rest as bytes from value*255 truncated
		/// toward zero. For example, (2, 0.5, 0, 1) marks only slot 0 and then writes float 2, byte
		/// 127, byte 0 and byte 255. A channel of exactly 1 is not marked.
		/// </summary>
		protected virtual void WriteInternal(Color value)
		{
			var header = (byte)0;
			for (var i = 0; i < 4; ++i)
				header = BooleanPacker.Set(header, i, value[i] > 1);

			WriteInternal(header);

			for (var i = 0; i < 4; ++i)
			{
				if (BooleanPacker.Get(header, i))
					WriteInternal(value[i]);
				else 
					WriteInternal((byte)(value[i] * 255d));

			}
		}
		/// <summary>
		/// Each element is converted to Color32 and the record type is Color, matching the
		/// single-value Write(Color).
		/// </summary>
		public virtual bool Write(Color[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Color, buffer.Length);
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal((Color32)buffer[i]);
			return true;
		}

		public virtual void Write(Color32 value)
		{
			WriteTypeInfo(SaveValueType.Color, 1);
			WriteInternal(value);
		}

		public virtual bool Write(Color32[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Color, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Color[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal((Color32)buffer[i]);
		}
		protected virtual void WriteInternal(Color32[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		/// <summary>
		/// Four bytes in r, g, b, a order.
		/// </summary>
		protected virtual void WriteInternal(Color32 value)
		{
			WriteInternal(value.r);
			WriteInternal(value.g);
			WriteInternal(value.b);
			WriteInternal(value.a);
		}

		public virtual void Write(Quaternion value)
		{
			WriteTypeInfo(SaveValueType.Quaternion, 1);
			WriteInternal(value);
		}

		public virtual bool Write(Quaternion[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Quaternion, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Quaternion[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		protected virtual void WriteInternal(Quaternion value)
		{
			WriteInternal(value.x);
			WriteInternal(value.y);
			WriteInternal(value.z);
			WriteInternal(value.w);
		}

		public virtual void Write(Rect rect)
		{
			WriteTypeInfo(SaveValueType.Rect, 1);
			WriteInternal(rect);
		}

		public virtual bool Write(Rect[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Rect, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Rect[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		/// <summary>
		/// Stored as four floats: xMin, yMin, width, height.
		/// </summary>
		protected virtual void WriteInternal(Rect rect)
		{
			WriteInternal(rect.xMin);
			WriteInternal(rect.yMin);
			WriteInternal(rect.width);
			WriteInternal(rect.height);
		}

		public virtual void Write(Matrix4x4 matrix)
		{
			WriteTypeInfo(SaveValueType.Matrix, 1);
			WriteInternal(matrix);
		}

		public virtual bool Write(Matrix4x4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Matrix, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		protected virtual void WriteInternal(Matrix4x4[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		/// <summary>
		/// Sixteen floats in the order of Unity's single-index indexer, which runs down each column
		/// before moving to the next.
		/// </summary>
		protected virtual void WriteInternal(Matrix4x4 matrix)
		{
			for (var i = 0; i < 16; ++i)
				WriteInternal(matrix[i]);
		}

		public virtual void Write(char value)
		{
			WriteTypeInfo(SaveValueType.Char, 1);
			WriteInternal(value);
		}

		public virtual bool Write(char[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Char, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		/// <summary>
		/// As with the ranged byte overload, the header records count and the index range is not
		/// checked before writing.
		/// </summary>
		public virtual bool Write(char[] buffer, int index, int count)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Char, count);
			WriteInternal(buffer, index, count);
			return true;
		}
		protected virtual void WriteInternal(char[] buffer, int index, int count)
		{
			for (var i = 0; i < count; ++i)
				WriteInternal(buffer[index + i]);
		}
		protected virtual void WriteInternal(char[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(long value)
		{
			WriteTypeInfo(SaveValueType.Long, 1);
			WriteInternal(value);
		}

		public virtual bool Write(long[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Long, buffer.Length);
			WriteInternal(buffer);
			return true;
		}
		public virtual void WriteInternal(long[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(float value)
		{
			WriteTypeInfo(SaveValueType.Float, 1);
			WriteInternal(value);
		}

		public virtual bool Write(float[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Float, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		public virtual void WriteInternal(float[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(ushort value)
		{
			WriteTypeInfo(SaveValueType.UShort, 1);
			WriteInternal(value);
		}

		public virtual bool Write(ushort[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.UShort, buffer.Length);
			WriteInternal(buffer);
			return true;
		}

		public virtual void WriteInternal(ushort[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		public virtual void Write(ulong value)
		{
			WriteTypeInfo(SaveValueType.ULong, 1);
			WriteInternal(value);
		}

		public virtual bool Write(ulong[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.ULong, buffer.Length);
			WriteInternal(buffer);
			return true;
		}
		public virtual void WriteInternal(ulong[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}
		public virtual void Write(double value)
		{
			WriteTypeInfo(SaveValueType.Double, 1);
			WriteInternal(value);
		}

		public virtual bool Write(double[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Double, buffer.Length);
			WriteInternal(buffer);
			return true;
		}
		public virtual void WriteInternal(double[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		/// <summary>
		/// The range check only logs; the value is still cast and written, so in an unchecked
		/// context 300 becomes byte 44 (300 - 256).
		/// </summary>
		public virtual void WriteByte(int value)
		{
			AssertWithinByteRange(value);
			Write((byte)value);
		}

		/// <summary>
		/// The header comes before the element checks, so an out-of-range element still ends up in
		/// a complete record as a truncated value.
		/// </summary>
		public virtual bool WriteByte(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Byte, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
			{
				AssertWithinByteRange(buffer[i]);
				WriteInternal((byte)buffer[i]);
			}
			return true;
		}

		protected bool AssertWithinByteRange(int value)
		{
			if (value < byte.MinValue || value > byte.MaxValue)
			{
				LogError("Value {0} is out of byte range.", value);
				return false;
			}
			return true;
		}

		/// <summary>
		/// An out-of-range value is logged and then cast anyway, so 200 becomes -56.
		/// </summary>
		public virtual void WriteSByte(int value)
		{
			AssertWithinSByteRange(value);
			Write((sbyte)value);
		}

		public virtual bool WriteSByte(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.SByte, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
			{
				AssertWithinSByteRange(buffer[i]);
				WriteInternal((sbyte)buffer[i]);
			}
			return true;
		}

		public virtual void WriteInternal(sbyte[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		protected bool AssertWithinSByteRange(int value)
		{
			if (value < sbyte.MinValue || value > sbyte.MaxValue)
			{
				LogError("Value {0} is out of sbyte range.", value);
				return false;
			}
			return true;
		}

		/// <summary>
		/// An out-of-range value is logged and then cast anyway, so 40000 becomes -25536.
		/// </summary>
		public virtual void WriteInt16(int value)
		{
			AssertWithinShortRange(value);
			Write((short)value);
		}

		public virtual bool WriteInt16(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Short, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
			{
				AssertWithinShortRange(buffer[i]);
				WriteInternal((short)buffer[i]);
			}
			return true;
		}

		public virtual void WriteInternal(short[] buffer)
		{
			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(buffer[i]);
		}

		protected bool AssertWithinShortRange(int value)
		{
			if (value < short.MinValue || value > short.MaxValue)
			{
				LogError("Value {0} is out of short range.", value);
				return false;
			}
			return true;
		}

		/// <summary>
		/// An out-of-range value is logged and then cast anyway, so -1 becomes 65535.
		/// </summary>
		public virtual void WriteUInt16(int value)
		{
			AssertWithinUShortRange(value);
			Write((ushort)value);
		}

		public virtual bool WriteUInt16(int[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.UShort, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
			{
				AssertWithinUShortRange(buffer[i]);
				WriteInternal((ushort)buffer[i]);
			}
			return true;
		}

		/// <summary>
		/// Keeps only x and y; the Vector4 to Vector2 conversion drops z and w.
		/// </summary>
		public void WriteVector2(Vector4 value)
		{
			Write((Vector2)value);
		}

		public bool WriteVector2(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Vector2, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal((Vector2)buffer[i]);

			return true;
		}

		/// <summary>
		/// Keeps x, y and z and drops w.
		/// </summary>
		public void WriteVector3(Vector4 value)
		{
			Write((Vector3)value);
		}

		public bool WriteVector3(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Vector3, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal((Vector3)buffer[i]);

			return true;
		}

		/// <summary>
		/// x, y, z, w become r, g, b, a and then pass through Write(Color), so they are stored as
		/// clamped bytes.
		/// </summary>
		public void WriteColor(Vector4 value)
		{
			Write((Color)value);
		}

		public bool WriteColor(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Color, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal((Color32)(Color)buffer[i]);

			return true;
		}

		/// <summary>
		/// x and y become the position, and z and w become the width and height.
		/// </summary>
		public void WriteRect(Vector4 value)
		{
			Write(new Rect(value.x, value.y, value.z, value.w));
		}

		/// <summary>
		/// The array form converts each element through UnityConvert.ToRect rather than the Rect
		/// constructor used by the single value.
		/// </summary>
		public bool WriteRect(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Rect, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(UnityConvert.ToRect(buffer[i]));

			return true;
		}
		/// <summary>
		/// UnityConvert.ToQuaternion decides the component mapping; what gets written is an
		/// ordinary Quaternion record.
		/// </summary>
		public void WriteQuaternion(Vector4 value)
		{
			Write(UnityConvert.ToQuaternion(value));
		}

		public bool WriteQuaternion(Vector4[] buffer)
		{
			if (buffer == null)
			{
				LogNullBufferError();
				return false;
			}
			WriteTypeInfo(SaveValueType.Quaternion, buffer.Length);

			for (var i = 0; i < buffer.Length; ++i)
				WriteInternal(UnityConvert.ToQuaternion(buffer[i]));

			return true;
		}

		/// <summary>
		/// Writes no header of its own: the state object calls back into this writer to write what
		/// it holds. A null state throws NullReferenceException.
		/// </summary>
		public void Write(IState state)
		{
			state.GetState(this);
		}

		/// <summary>
		/// Writes typeof(T) as a Type record; typeof never yields null, so this never takes the
		/// null branch in Write(Type).
		/// </summary>
		public void Write<T>()
		{
			Write(typeof(T));
		}

		/// <summary>
		/// Records the runtime type, not the static one; a null obj throws NullReferenceException
		/// from GetType.
		/// </summary>
		public void WriteType(object obj)
		{
			Write(obj.GetType());
		}
		/// <summary>
		/// A null type is logged, and nothing is written, not even the header.
		/// </summary>
		public void Write(Type type)
		{
			if (type is null)
			{
				LogNullParameterError(nameof(type));
				return;
			}

			WriteTypeInfo(SaveValueType.Type, 1);
			WriteInternal(type);
		}
		/// <summary>
		/// Stored as Type.FullName through the string writer; in Type arrays each name follows the
		/// previous one with no header between.
		/// </summary>
		protected virtual void WriteInternal(Type type)
		{
			WriteInternal(type.FullName);
		}

		protected bool AssertWithinUShortRange(int value)
		{
			if (value < ushort.MinValue || value > ushort.MaxValue)
			{
				LogError("Value {0} is out of ushort range.", value);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The primitive encoders that every other method ends in; the subclass alone defines their
		/// byte layout.
		/// </summary>
		protected abstract void WriteInternal(double value);
		protected abstract void WriteInternal(ulong value);
		protected abstract void WriteInternal(uint value);
		protected abstract void WriteInternal(ushort value);

		protected abstract void WriteInternal(string value);
		protected abstract void WriteInternal(float value);
		protected abstract void WriteInternal(sbyte value);
		protected abstract void WriteInternal(long value);
		protected abstract void WriteInternal(int value);
		protected abstract void WriteInternal(decimal value);
		protected abstract void WriteInternal(char value);
		protected abstract void WriteInternal(byte value);
		protected abstract void WriteInternal(bool value);
		protected abstract void WriteInternal(short value);
		protected abstract long Position { get; }
		/// <summary>
		/// Every record starts here, with the SaveValueType's numeric value as one byte and then
		/// count through the int writer. The range check only logs, so an enum value above 255
		/// would be truncated. A reader must consume this byte and this int before the payload.
		/// </summary>
		protected virtual void WriteTypeInfo(SaveValueType type, int count)
		{
			var typeNumber = (int)type;
			AssertWithinByteRange(typeNumber);
			WriteInternal((byte)typeNumber);
			WriteInternal(count);
		}

		protected void LogNullBufferError()
		{
			LogError("Buffer can not be null");
		}
		protected void LogNullParameterError(string name)
		{
			LogError("Parameter {0} can not be null", name);
		}

		/// <summary>
		/// Prefixes the runtime class name in brackets, so messages raised in a subclass carry that
		/// subclass's name; format and args follow string.Format rules.
		/// </summary>
		protected virtual void LogError(string format, params object[] args)
		{
			Debug.LogError(string.Format("[{0}] {1}", GetType().Name, string.Format(format, args)));
		}

	}
}
