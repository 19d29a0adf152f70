// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is drawn, so a capture is a blank (black, opaque) PNG of the screen's size.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public static partial class ScreenCapture
	{
		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
			int scale = superSize < 1 ? 1 : superSize, w = Screen.width * scale, h = Screen.height * scale;
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + w * 3]; // filter byte 0, then RGB zeros
				for (int y = 0; y < h; y++) z.Write(row, 0, row.Length);
			}
			using (var f = new BinaryWriter(File.Create(filename)))
			{
				f.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
				var ihdr = new MemoryStream();
				WriteInt(ihdr, w); WriteInt(ihdr, h);
				ihdr.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5); // 8-bit RGB
				Chunk(f, "IHDR", ihdr.ToArray());
				Chunk(f, "IDAT", raw.ToArray());
				Chunk(f, "IEND", new byte[0]);
			}
		}

		static void WriteInt(Stream s, int v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

		static void Chunk(BinaryWriter f, string type, byte[] data)
		{
			var body = new MemoryStream();
			body.Write(Encoding.ASCII.GetBytes(type), 0, 4);
			body.Write(data, 0, data.Length);
			byte[] b = body.ToArray();
			uint crc = 0xFFFFFFFF;
			foreach (byte x in b)
			{
				crc ^= x;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			var len = new MemoryStream(); WriteInt(len, data.Length); WriteInt(body = new MemoryStream(), (int)~crc);
			f.Write(len.ToArray()); f.Write(b); f.Write(body.ToArray());
		}
	}
}
