/*
 * Treats a byte array as a growable string of bits addressed by one flat index, where bit 0 is the
 * lowest bit of byte 0. Reads and writes both go through EnsureArray, so a null or short array is
 * created or enlarged to hold the addressed byte, even on a read. BitStringEnumMask keeps such an
 * array next to an enum type's assembly-qualified name for Unity serialization. It tests values as
 * bit indexes.
 */
using System;
using ZaldeLix.Reflection;
using UnityEngine;

namespace ZaldeLix.Utility
{
	public static class BitString
	{
		private const int BITS_IN_BYTE = 8;

		public static bool GetBit( ref byte[ ] array, int index )
		{
			// Example: index 11 maps to byte 1, bit 3.
			GetIndexes( index, out var byteIndex, out var bitIndex );
			return GetBit( GetByte( ref array, byteIndex ), bitIndex );
		}

		public static void SetBit( ref byte[ ] array, int index, bool value )
		{
			GetIndexes( index, out var byteIndex, out var bitIndex );
			SetByte( ref array, byteIndex, SetBit( GetByte( ref array, byteIndex ), bitIndex, value ) );
		}

		public static byte SetBit( byte array, int index, bool value )
		{
			var mask = 1 << index;
			return value ? ( byte )( array | mask ) : ( byte )( array & ~mask );
		}

		public static bool GetBit( byte array, int index )
		{
			// Shift binds tighter than &, so this tests array & (1 << index).
			return ( array & 1 << index ) != 0;
		}

		private static byte GetByte( ref byte[ ] array, int index )
		{
			EnsureArray( ref array, index );
			return array[ index ];
		}

		private static void SetByte( ref byte[ ] array, int index, byte value )
		{
			EnsureArray( ref array, index );
			array[ index ] = value;
		}

		private static void EnsureArray( ref byte[ ] array, int byteIndex )
		{
			// The array grows to exactly byteIndex + 1 bytes. Existing bytes are kept and new ones
			// are zero, so bits never set read as false.
			var length = Mathf.Max( 0, byteIndex + 1 );
			if( array == null )
			{
				array = new byte[ length ];
				return;
			}

			if( array.Length <= byteIndex )
			{
				Array.Resize( ref array, length );
			}
		}

		private static void GetIndexes( int index, out int byteIndex, out int bitIndex )
		{
			byteIndex = index / BITS_IN_BYTE;
			bitIndex = index % BITS_IN_BYTE;
		}
	}

	[Serializable]
	public class BitStringEnumMask
	{
		[SerializeField] private string enumType;
		[SerializeField] private byte[ ] value;
		
		public BitStringEnumMask( Type type )
		{
			// The bit array starts null and is created on the first bit access.
			enumType = type.AssemblyQualifiedName;
			value = null;
		}
		
		public byte[ ] Value => value;

		public Type EnumType => Type.GetType( enumType );

		public void SetBit( int index, bool value )
		{
			BitString.SetBit( ref this.value, index, value );
		}

		public bool GetBit( int index )
		{
			return BitString.GetBit( ref value, index );
		}

		public bool Contains( int value )
		{
			return GetBit( value );
		}

		public bool Contains<T>( T value ) where T : unmanaged, Enum
		{
			// ReflectionUtility turns the enum value into an int, which is then used as the bit
			// index.
			var intValue = ReflectionUtility.SpecializeTypeUnsafe<T, int>( value );
			return GetBit( intValue );
		}
	}
}
