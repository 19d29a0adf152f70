/*
 * Shared helpers. They cover YAML deserialization that supports merge keys and skips unknown
 * fields, texture assignment that also updates an AspectRatioFitter, and logging prefixed with the
 * caller's file name.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using YamlDotNet.Core;
using YamlDotNet.Serialization;
using Object = UnityEngine.Object;

namespace Brivono.Launcher
{
	internal static class Utils
	{
		private static IDeserializer deserializer;

		public static T Deserialize<T>(string data)
		{
			// Built lazily on first use and reused for every later call.
			deserializer ??= new DeserializerBuilder()
				.IgnoreUnmatchedProperties()
				.Build();
			using var reader = new StringReader(data);
			var parser = new Parser(reader);
			// MergingParser resolves YAML merge keys (<<) before deserialization.
			return deserializer.Deserialize<T>(new MergingParser(parser));
		}

		public static void SetTextureAndAspect(this RawImage img, Visual visual)
		{
			if (visual == null || visual.Texture == null) return;
			SetTextureAndAspect(img, visual.Texture);
		}

		public static void SetTextureAndAspect(this RawImage img, Texture texture)
		{
			if (img == null || texture == null) return;
			img.texture = texture;
			var aspectRatioFitter = img.GetComponent<AspectRatioFitter>();
			if (aspectRatioFitter == null) return;
			aspectRatioFitter.aspectRatio = GetAspectRatio(texture);
		}

		public static RectTransform GetRectTransform(this MonoBehaviour behaviour)
		{
			behaviour.TryGetComponent(out RectTransform c);
			return c;
		}

		public static float GetAspectRatio(this Texture texture)
		{
			// Width divided by height, so 1920x1080 gives about 1.78. A missing texture yields 0.
			if (texture != null) return (float) texture.width / texture.height;
			return 0;
		}

		public static void Log(this string msg, [System.Runtime.CompilerServices.CallerFilePath] string filePath = null)
		{
			// The compiler fills filePath, so the prefix is the calling source file's name without
			// its extension.
			var className = Path.GetFileNameWithoutExtension(filePath);
			Debug.Log($"[{className}] {msg}");
		}
	}
}
