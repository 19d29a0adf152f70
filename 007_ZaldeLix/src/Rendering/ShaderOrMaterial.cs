/*
 * Holds a Unity Object that may be a Shader or a Material and lazily resolves both from it. The
 * Shader and Material getters, and HasValue through Shader, call Initialize. Initialize rebuilds
 * the cache whenever the public obj no longer matches the cached source. A Shader source gets a
 * new Material built from it, and a Material source supplies its own shader. Dispose destroys only
 * the material this class created, never a caller's material.
 */
using UnityEngine;

namespace ZaldeLix.Rendering
{
	[System.Serializable]
	public class ShaderOrMaterial : System.IDisposable
	{
		private enum SourceMode
		{
			None,
			Shader,
			Material
		}

		public bool HasValue => Shader != null;

		public Material Material { get { Initialize(); return material; } }

		/// <summary>
		/// Any read of Shader, including through HasValue, runs Initialize first.
		/// </summary>
		public Shader Shader { get { Initialize(); return shader; } }

		public Object obj;

		private SourceMode sourceMode;

		private Material material;

		private Shader shader;


		public ShaderOrMaterial(Material material)
			: this((Object)material)
		{

		}

		public ShaderOrMaterial(Shader shader)
			: this((Object)shader)
		{

		}

		private ShaderOrMaterial(Object obj)
		{
			this.obj = obj;
			this.sourceMode = SourceMode.None;
			this.material = null;
			this.shader = null;
		}

		private void Initialize()
		{
			switch (sourceMode)
			{
				case SourceMode.Shader:
					// Casting to object compares identity and bypasses Unity's overloaded ==, so
					// reassigning obj to another asset is detected.
					if ((object)shader == (object)obj)
						return;
					break;
				case SourceMode.Material:
					if ((object)material == (object)obj)
						return;

					break;
			}

			CacheValues(obj);
		}

		private void CacheValues(Object obj)
		{
			// Runs first so a material built from the previous shader is destroyed before the
			// cached fields are replaced.
			Dispose();

			this.shader = obj as Shader;

			if (shader != null)
			{
				this.material = CreateMaterial(shader);
				this.sourceMode = SourceMode.Shader;
				return;
			}

			this.material = obj as Material;

			if (material != null)
			{
				this.shader = material.shader;
				this.sourceMode = SourceMode.Material;
			}
		}

		private Material CreateMaterial(Shader shader)
		{
			return new Material(shader);
		}

		public void Dispose()
		{
			// In Material mode the material belongs to the caller, so it is only released; in
			// Shader mode it came from CreateMaterial and is destroyed.
			if (sourceMode != SourceMode.Material)
				Destroy(material);

			material = null;
			shader = null;
		}

		private static void Destroy(Material material)
		{
			if (material == null)
				return;

			// Object.Destroy is for play mode; outside play mode Unity needs DestroyImmediate.
			if (Application.isPlaying)
				Object.Destroy(material);
			else
				Object.DestroyImmediate(material);
		}
	}
}
