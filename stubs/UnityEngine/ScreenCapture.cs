// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is drawn, so a capture is a blank (black, opaque) PNG of the screen's size.
using System.IO;

namespace UnityEngine
{
	public static partial class ScreenCapture
	{
		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
			int scale = superSize < 1 ? 1 : superSize;
			var blank = new Texture2D(Screen.width * scale, Screen.height * scale);
			var pixels = blank.GetPixels();
			System.Array.Fill(pixels, Color.black);
			blank.SetPixels(pixels);
			File.WriteAllBytes(filename, blank.EncodeToPNG());
			Object.DestroyImmediate(blank);
		}
	}
}
