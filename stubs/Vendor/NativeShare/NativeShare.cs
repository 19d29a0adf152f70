// Stand-in for NativeShare (native share-sheet plugin for mobile): collects the files to share; there is no share sheet, so Share sends nothing.
using System.Collections.Generic;

public class NativeShare
{
	readonly List<string> files = new List<string>();

	public NativeShare AddFile(string filePath, string mime = null)
	{
		if (!string.IsNullOrEmpty(filePath))
			files.Add(filePath);
		return this;
	}

	public void Share()
	{
	}
}
