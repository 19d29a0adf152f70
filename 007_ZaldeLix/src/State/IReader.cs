/*
 * Reads a tagged save stream. Each method reads one value or fills an array, and values must be
 * read in the order and with the kinds an IWriter wrote them. Overloads come in three forms: plain
 * typed reads, array fills, and named forms that read narrow integer or vector kinds into int or
 * Vector4 arrays. These mirror IWriter's WriteByte(int[]) and WriteVector2(Vector4[]) families.
 */
using System;
using UnityEngine;

namespace ZaldeLix.State {

	/// <summary>
	/// Reads the tagged save values an IWriter wrote, in the same order.
	/// </summary>
	public interface IReader {

		long Position { get; }

		bool ReadBoolean();
		bool Read(bool[] buffer);
		int Read(bool[] buffer, int index, int count);
		byte ReadByte();
		/// <summary>
		/// Fills an int array from values stored as bytes, the counterpart of
		/// IWriter.WriteByte(int[]); the SByte, Int16 and UInt16 forms work the same way.
		/// </summary>
		bool ReadByte(int[] buffer);
		bool Read(byte[] buffer);
		int Read(byte[] buffer, int index, int count);
		char ReadChar();
		bool Read(char[] buffer);
		int Read(char[] buffer, int index, int count);
		Color ReadColor();
		/// <summary>
		/// Counterpart of IWriter.WriteColorHDR; SaveValueType has a separate ColorHDR tag beside
		/// Color.
		/// </summary>
		Color ReadColorHDR();
		/// <summary>
		/// Reads colours into Vector4 slots, the counterpart of IWriter.WriteColor(Vector4[]); the
		/// Quaternion, Rect, Vector2 and Vector3 forms follow the same pattern.
		/// </summary>
		bool ReadColor(Vector4[] buffer);
		bool Read(Color[] buffer);
		Color32 ReadColor32();
		bool Read(Color32[] buffer);
		decimal ReadDecimal();
		bool Read(decimal[] buffer);
		double ReadDouble();
		bool Read(double[] buffer);
		short ReadInt16();
		bool ReadInt16(int[] buffer);
		bool Read(short[] buffer);
		int ReadInt32();
		bool Read(int[] buffer);
		long ReadInt64();
		bool Read(long[] buffer);
		Matrix4x4 ReadMatrix();
		bool Read(Matrix4x4[] buffer);
		Quaternion ReadQuaternion();
		bool ReadQuaternion(Vector4[] buffer);
		bool Read(Quaternion[] buffer);
		Rect ReadRect();
		bool ReadRect(Vector4[] buffer);
		bool Read(Rect[] buffer);
		sbyte ReadSByte();
		bool ReadSByte(int[] buffer);
		bool Read(sbyte[] buffer);
		float ReadSingle();
		bool Read(float[] buffer);
		string ReadString();
		bool Read(string[] buffer);
		Type ReadType();
		bool Read(Type[] buffer);
		ushort ReadUInt16();
		bool ReadUInt16(int[] buffer);
		bool Read(ushort[] buffer);
		uint ReadUInt32();
		bool Read(uint[] buffer);
		ulong ReadUInt64();
		bool Read(ulong[] buffer);
		Vector2 ReadVector2();
		bool ReadVector2(Vector4[] buffer);
		bool Read(Vector2[] buffer);
		Vector3 ReadVector3();
		bool ReadVector3(Vector4[] buffer);
		bool Read(Vector3[] buffer);
		Vector4 ReadVector4();
		bool Read(Vector4[] buffer);

	}

}
