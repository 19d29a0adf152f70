/*
 * Packs and reads bit fields inside one byte, either single flags at a bit position or a run of
 * count bits holding a small number. Bad arguments are logged through Unity's Debug and answered
 * with 0 or false instead of an exception.
 */
using UnityEngine;

namespace ZaldeLix.State {

	public static class BooleanPacker {

		public const int BITS_IN_BYTE = 8;

		/// <summary>
		/// Clears the bit at position, then ORs in 1 or 0 there; e.g. Set(0b0101, 1, true) gives
		/// 0b0111.
		/// </summary>
		public static byte Set(this byte pack, int position, bool value) {
			if (position < 0 || position > BITS_IN_BYTE) {
				Debug.LogErrorFormat("Attempted to set position {0}", position);
				return 0;
			}
			return (byte)((pack &~(1 << position)) | ((value ? 1 : 0) << position));
		}

		public static bool Get(this byte pack, int position) {
			if (position < 0 || position > BITS_IN_BYTE) {
				Debug.LogErrorFormat("Attempted to get position {0}", position);
				return false;
			}
			return (pack & (1 << position)) != 0;
		}

		public static byte Set(byte pack, int position, int count, byte value) {
			if (count <= 0) {
				Debug.LogErrorFormat("Count must be larger than zero.");
				return 0;
			}
			if (position < 0 || position > BITS_IN_BYTE) {
				Debug.LogErrorFormat("Attempted to set position {0}", position);
				return 0;
			}
			if (position + count < 0 || position + count > BITS_IN_BYTE) {
				Debug.LogErrorFormat("Attempted to set position {0}", position + count);
				return 0;
			}
			// The value must fit in count bits: with count 3, value 8 shifts to 1 and is rejected.
			if (value >> count != 0) {
				Debug.LogErrorFormat("Value {0} is too large to fit in {1} bits.", value, count);
				return 0;
			}
			// Clears the target bits first, then ORs the value in, so old bits there do not stay
			// set.
			return (byte)((pack & ~((0xFF >> (BITS_IN_BYTE - count)) << position)) | value << position);
		}

		public static byte Get(byte pack, int position, int count) {
			if (count <= 0) {
				Debug.LogErrorFormat("Count must be larger than zero.");
				return 0;
			}
			if (position < 0 || position > BITS_IN_BYTE) {
				Debug.LogErrorFormat("Attempted to get position {0}", position);
				return 0;
			}
			if (position + count < 0 || position + count > BITS_IN_BYTE) {
				Debug.LogErrorFormat("Attempted to get position {0}", position + count);
				return 0;
			}
			// Shifts the field down to bit 0, then masks its low count bits; e.g. pack 0b10110,
			// position 2, count 2 gives 0b101 & 0b11 = 0b01.
			return (byte)((pack >> position) & (0xFF >> (BITS_IN_BYTE - count)));
		}
	}

}
