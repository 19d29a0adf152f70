/*
 * Writes a tagged save stream. Each call appends one value or an array, and an IReader must read
 * them back in the same order with the matching method. Most overloads are picked by the
 * argument's C# type. The named WriteByte-style and WriteVector2-style methods let the caller
 * choose the saved kind instead. Only char, byte and bool arrays have an index-and-count form.
 */
using UnityEngine;

namespace ZaldeLix.State {

	/// <summary>
	/// Writes tagged save values; an IReader reads them back in the same order.
	/// </summary>
	public interface IWriter {

		void Write(double value);
		bool Write(double[] buffer);
		void Write(ulong value);
		bool Write(ulong[] buffer);
		void Write(uint value);
		bool Write(uint[] buffer);
		void Write(ushort value);
		bool Write(ushort[] buffer);
		void Write(string value);
		bool Write(string[] buffer);
		void Write(float value);
		bool Write(float[] buffer);
		void Write(sbyte value);
		bool Write(sbyte[] buffer);
		void Write(long value);
		bool Write(long[] buffer);
		void Write(int value);
		bool Write(int[] buffer);
		void Write(decimal value);
		bool Write(decimal[] buffer);
		void Write(char value);
		bool Write(char[] buffer);
		bool Write(char[] buffer, int index, int count);
		void Write(byte value);
		bool Write(byte[] buffer);
		bool Write(byte[] buffer, int index, int count);
		void Write(bool value);
		bool Write(bool[] buffer);
		bool Write(bool[] buffer, int index, int count);
		void Write(short value);
		bool Write(short[] buffer);
		void Write(Vector2 value);
		bool Write(Vector2[] buffer);
		void Write(Vector3 value);
		bool Write(Vector3[] buffer);
		void Write(Vector4 value);
		bool Write(Vector4[] buffer);
		void Write(Matrix4x4 matrix);
		bool Write(Matrix4x4[] buffer);
		void Write(Color value);
		bool Write(Color[] buffer);
		void Write(Color32 value);
		bool Write(Color32[] buffer);
		void Write(Quaternion value);
		bool Write(Quaternion[] buffer);
		void Write(Rect value);
		bool Write(Rect[] buffer);

		/// <summary>
		/// These take int but name the saved kind, so the caller picks the encoding: Write(200)
		/// resolves to Write(int), while WriteByte(200) selects the byte form.
		/// </summary>
		void WriteSByte(int value);
		bool WriteSByte(int[] buffer);
		void WriteByte(int value);
		bool WriteByte(int[] buffer);
		void WriteInt16(int value);
		bool WriteInt16(int[] buffer);
		void WriteUInt16(int value);
		bool WriteUInt16(int[] buffer);

		/// <summary>
		/// The method name, not the Vector4 argument, names the saved kind;
		/// IReader.ReadVector2(Vector4[]) and the other named forms read these back.
		/// </summary>
		void WriteVector2(Vector4 value);
		bool WriteVector2(Vector4[] buffer);
		void WriteVector3(Vector4 value);
		bool WriteVector3(Vector4[] buffer);
		void WriteColor(Vector4 value);
		/// <summary>
		/// Separate from Write(Color), matching IReader.ReadColorHDR and the ColorHDR tag.
		/// </summary>
		void WriteColorHDR(Color value);
		bool WriteColor(Vector4[] buffer);
		void WriteRect(Vector4 value);
		bool WriteRect(Vector4[] buffer);
		void WriteQuaternion(Vector4 value);
		bool WriteQuaternion(Vector4[] buffer);

		/// <summary>
		/// Takes any IState, the interface that IMaterial and IRandom extend.
		/// </summary>
		void Write(IState state);

	}

}
