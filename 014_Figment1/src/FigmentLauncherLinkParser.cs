/*
 * Opens launcher link URIs through Unity's Application.OpenURL.
 */
using Brivono.Launcher;
using UnityEngine;

public class FigmentLauncherLinkParser : DefaultLinkParser
{
	protected override void Open(string uri)
	{
		Application.OpenURL(uri);
	}
}
