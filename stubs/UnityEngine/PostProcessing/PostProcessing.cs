// Stand-in for UnityEngine.Rendering.PostProcessing (Unity Post Processing Stack v2 package: volumes, profiles, effect settings/renderers, parameters, layer): settings are plain value holders; no effect is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
	public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class PostProcessAttribute : Attribute
	{
		public readonly Type renderer;
		public readonly PostProcessEvent eventType;
		public readonly string menuItem;
		public readonly bool allowInSceneView;

		public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
		{
			this.renderer = renderer;
			this.eventType = eventType;
			this.menuItem = menuItem;
			this.allowInSceneView = allowInSceneView;
		}
	}

	/// <summary>A setting's value and whether the volume overrides it.</summary>
	[Serializable]
	public class ParameterOverride<T>
	{
		/// <summary>
		/// Only the value is held here; the package's class also carries an overrideState flag.
		/// </summary>
		public T value;

		public static implicit operator T(ParameterOverride<T> prop) => prop.value;
	}

	[Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
	[Serializable] public sealed class IntParameter : ParameterOverride<int> { }
	[Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
	[Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
	[Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

	/// <summary>One effect's settings inside a profile.</summary>
	[Serializable]
	public class PostProcessEffectSettings : ScriptableObject
	{
		public bool active = true;
		public BoolParameter enabled = new BoolParameter { value = false };
	}

	public sealed class PostProcessProfile : ScriptableObject
	{
		public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

		public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
		{
			foreach (PostProcessEffectSettings s in settings)
				if (s is T t)
				{
					outSetting = t;
					return true;
				}
			outSetting = null;
			return false;
		}
	}

	public class PostProcessVolume : MonoBehaviour
	{
		public PostProcessProfile sharedProfile;
		public float weight = 1f;
		public float priority;

		PostProcessProfile m_Profile;

		/// <summary>This volume's own profile, copied from the shared one on first use.</summary>
		public PostProcessProfile profile
		{
			get
			{
				if (m_Profile == null && sharedProfile != null)
				{
					m_Profile = ScriptableObject.CreateInstance<PostProcessProfile>();
					foreach (PostProcessEffectSettings s in sharedProfile.settings)
						m_Profile.settings.Add(Object.Instantiate(s));
				}
				return m_Profile;
			}
			set => m_Profile = value;
		}
	}

	public sealed class PostProcessLayer : MonoBehaviour
	{
		public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

		public Antialiasing antialiasingMode;
	}

	/// <summary>A material's property values for one full-screen pass.</summary>
	public sealed class PropertySheet
	{
		internal PropertySheet(Material material) { this.material = material; }

		public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
		public Material material { get; }
	}

	public sealed class PropertySheetFactory
	{
		readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

		public PropertySheet Get(Shader shader)
		{
			if (shader == null)
				throw new ArgumentException("Invalid shader (null)");
			if (!sheets.TryGetValue(shader, out PropertySheet sheet))
				sheets[shader] = sheet = new PropertySheet(new Material(shader));
			return sheet;
		}
	}

	public sealed class PostProcessRenderContext
	{
		public Camera camera { get; set; }
		public CommandBuffer command { get; set; }
		public RenderTargetIdentifier source { get; set; }
		public RenderTargetIdentifier destination { get; set; }
		public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
	}

	public abstract class PostProcessEffectRenderer
	{
		public virtual void Init() { }
		public virtual void Release() { }
		public abstract void Render(PostProcessRenderContext context);
	}

	public abstract class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
	{
		public T settings { get; internal set; }
	}

	public static class RuntimeUtilities
	{
		/// <summary>Queues a full-screen pass on the command buffer; nothing executes it here.</summary>
		public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false)
		{
		}
	}
}
