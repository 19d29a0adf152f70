// Stand-in for UnityEngine.Texture/Texture2D/ImageConversion (Unity engine): size and pixel holders; LoadImage reads a
// PNG or JPEG's size from its header (pixels are not decoded); EncodeToPNG writes the held pixels as a PNG.
using System;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public float mipMapBias { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	public partial class Texture2D : Texture
	{
		Color[] m_Pixels;
		public Texture2D(int width, int height) { Resize(width, height); }
		/// <summary>
		/// The format and mipmap flags are ignored, and pixels are always held as full Color
		/// values.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { }
		internal void Resize(int w, int h) { width = w; height = h; m_Pixels = new Color[w * h]; }
		public Color[] GetPixels() => (Color[])m_Pixels.Clone();
		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("SetPixels: array size does not match the texture size");
			m_Pixels = (Color[])colors.Clone();
		}
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel = 0)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels: array is smaller than the block");
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}
		/// <summary>Reads from the active render target; nothing is drawn here, so the pixels stay as they were.</summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
		/// <summary>
		/// Coordinates outside the texture are always clamped to the edge, whatever wrapMode is
		/// set; Unity repeats them when wrapMode is Repeat.
		/// </summary>
		public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color; }
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
	}

	/// <summary>A volume texture (e.g. a colour lookup table); holds its size.</summary>
	public partial class Texture3D : Texture { }

	public static partial class ImageConversion
	{
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
		{
			if (data == null) return false;
			int w = 0, h = 0;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{ w = BigEndian(data, 16); h = BigEndian(data, 20); }
			else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				// Walks the JPEG segments to the first start-of-frame marker (C0-CF except C4, C8, CC).
				for (int i = 2; i + 9 < data.Length && data[i] == 0xFF;)
				{
					byte m = data[i + 1];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC) { h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8]; break; }
					i += 2 + (data[i + 2] << 8 | data[i + 3]);
				}
			}
			if (w <= 0 || h <= 0) return false;
			// Resize replaces the pixel array with default (all-zero, clear) colours, so after a
			// successful load GetPixels holds no image content.
			tex.Resize(w, h);
			return true;
		}
		/// <summary>The pixels as an 8-bit RGBA PNG (rows bottom-up in the texture, top-down in the file).</summary>
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			var raw = new System.IO.MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Optimal, true))
				for (int y = tex.height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < tex.width; x++)
					{
						Color32 c = tex.GetPixel(x, y);
						z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a);
					}
				}
			var png = new System.IO.MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] header = new byte[13];
			PutBigEndian(header, 0, tex.width); PutBigEndian(header, 4, tex.height);
			header[8] = 8; header[9] = 6;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void Chunk(System.IO.Stream s, string type, byte[] data)
		{
			byte[] b = new byte[12 + data.Length];
			PutBigEndian(b, 0, data.Length);
			for (int i = 0; i < 4; i++) b[4 + i] = (byte)type[i];
			Buffer.BlockCopy(data, 0, b, 8, data.Length);
			PutBigEndian(b, 8 + data.Length, (int)Crc32.Compute(b, 4, 4 + data.Length));
			s.Write(b, 0, b.Length);
		}
		static void PutBigEndian(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }
		static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
	}
}
