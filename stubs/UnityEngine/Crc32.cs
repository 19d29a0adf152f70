// Stand-in helper (no Unity counterpart): the CRC-32 (IEEE, reflected 0xEDB88320) that PNG chunks and Animator hashes use.
namespace UnityEngine
{
	internal static class Crc32
	{
		internal static uint Compute(byte[] data, int offset, int count)
		{
			uint crc = 0xFFFFFFFF;
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= data[i];
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			return ~crc;
		}
	}
}
