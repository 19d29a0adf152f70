// Stand-in for UnityEngine.U2D (Unity engine: SpriteAtlas, SpriteAtlasManager): an atlas holds its sprites; the manager's request event is raised only by the engine, so it never fires here.
using System;
using System.Collections.Generic;

namespace UnityEngine.U2D
{
	public partial class SpriteAtlas : Object
	{
		internal readonly List<Sprite> sprites = new List<Sprite>();

		public int spriteCount => sprites.Count;
		public Sprite GetSprite(string name) => sprites.Find(s => s.name == name);
	}

	public static partial class SpriteAtlasManager
	{
		public static event Action<string, Action<SpriteAtlas>> atlasRequested { add { } remove { } }
	}
}
