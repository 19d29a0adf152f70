// Stand-in for Unity rendering (Unity engine: Renderer family, Material, MaterialPropertyBlock, Shader, Mesh, Sprite, RenderTexture, Camera, Projector, Gradient, Graphics, RenderSettings, CommandBuffer): plain value holders, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, R8 = 16, RHalf = 15, RFloat = 14 }
	public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	/// <summary>A GPU buffer; holds its size only.</summary>
	public partial class ComputeBuffer : IDisposable
	{
		public ComputeBuffer(int count, int stride) { this.count = count; this.stride = stride; }
		public int count { get; }
		public int stride { get; }
		public void Release() { }
		public void Dispose() { }
	}

	public partial class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
		static readonly HashSet<string> keywords = new HashSet<string>();

		/// <summary>A shader of that name (no shader code is loaded here).</summary>
		public static Shader Find(string name) => new Shader { name = name };

		/// <summary>
		/// Ids count up from 1 in the order names are first requested, so their values differ from
		/// Unity's.
		/// </summary>
		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				if (!ids.TryGetValue(name, out int id))
					ids[name] = id = ids.Count + 1;
				return id;
			}
		}

		public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
		public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
		public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
		public static float GetGlobalFloat(int nameID) => globals.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
		public static void SetGlobalVector(string name, Vector4 value) => SetGlobalVector(PropertyToID(name), value);
		public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
		public static void SetGlobalColor(string name, Color value) => SetGlobalColor(PropertyToID(name), value);
		public static void SetGlobalColor(int nameID, Color value) => globals[nameID] = value;
		public static Color GetGlobalColor(string name) => GetGlobalColor(PropertyToID(name));
		public static Color GetGlobalColor(int nameID) => globals.TryGetValue(nameID, out object v) && v is Color c ? c : default;
		public static void SetGlobalTexture(string name, Texture value) => SetGlobalTexture(PropertyToID(name), value);
		public static void SetGlobalTexture(int nameID, Texture value) => globals[nameID] = value;
		public static void SetGlobalMatrix(string name, Matrix4x4 value) => SetGlobalMatrix(PropertyToID(name), value);
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => globals[nameID] = value;
		public static Matrix4x4 GetGlobalMatrix(int nameID) => globals.TryGetValue(nameID, out object v) && v is Matrix4x4 m ? m : default;
		public static void SetGlobalInt(int nameID, int value) => SetGlobalFloat(nameID, value);
		public static int GetGlobalInt(int nameID) => (int)GetGlobalFloat(nameID);
		public static Vector4 GetGlobalVector(int nameID) => globals.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default;
		public static Texture GetGlobalTexture(int nameID) => globals.TryGetValue(nameID, out object v) ? v as Texture : null;
		/// <summary>No shader code is compiled here, so every shader counts as supported.</summary>
		public bool isSupported => true;
		public static void EnableKeyword(string keyword) => keywords.Add(keyword);
		public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public static bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
		public static void WarmupAllShaders() { }
	}

	/// <summary>A shader with its property values.</summary>
	public partial class Material : Object
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();
		readonly HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var kv in source.values) values[kv.Key] = kv.Value;
			keywords.UnionWith(source.keywords);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		/// <summary>
		/// This is true only after a value has been set under that name. Unity instead asks whether
		/// the material's shader declares the property.
		/// </summary>
		public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));
		public bool HasProperty(int nameID) => values.ContainsKey(nameID);
		public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public int GetInt(string name) => (int)GetFloat(name);
		public int GetInt(int nameID) => (int)GetFloat(nameID);
		public Matrix4x4 GetMatrix(int nameID) => values.TryGetValue(nameID, out object v) && v is Matrix4x4 m ? m : default;
		/// <summary>No shader passes are compiled here: one pass once a shader is set.</summary>
		public int passCount => shader != null ? 1 : 0;
		public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => values[nameID] = value;
		public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
		public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
		public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
		public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default;
		public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => values[nameID] = value;
		public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => values.TryGetValue(nameID, out object v) ? v as Texture : null;
		public void SetMatrix(string name, Matrix4x4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetMatrix(int nameID, Matrix4x4 value) => values[nameID] = value;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public void DisableKeyword(string keyword) => keywords.Remove(keyword);
		public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

		readonly Dictionary<string, string> tags = new Dictionary<string, string>();
		public void SetOverrideTag(string tag, string val) => tags[tag] = val;
		// Unity keeps a texture's offset and scale in the "<name>_ST" vector (scale xy, offset zw).
		public void SetTextureOffset(string name, Vector2 value) { Vector4 st = GetTextureST(name); SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }
		public void SetTextureScale(string name, Vector2 value) { Vector4 st = GetTextureST(name); SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
		Vector4 GetTextureST(string name) => values.ContainsKey(Shader.PropertyToID(name + "_ST")) ? GetVector(name + "_ST") : new Vector4(1f, 1f, 0f, 0f);
	}

	/// <summary>Per-renderer overrides of material values.</summary>
	public sealed partial class MaterialPropertyBlock
	{
		readonly Dictionary<int, object> values = new Dictionary<int, object>();

		public void Clear() => values.Clear();
		public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
		public void SetFloat(int nameID, float value) => values[nameID] = value;
		public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;
		public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
		public void SetColor(int nameID, Color value) => values[nameID] = value;
		public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : default;
		public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
		public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
		public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out object v) && v is Vector4 c ? c : default;
		public void SetInt(string name, int value) => SetFloat(name, value);
		public void SetInt(int nameID, int value) => SetFloat(nameID, value);
		public void SetMatrix(string name, Matrix4x4 value) => values[Shader.PropertyToID(name)] = value;
		public void SetMatrix(int nameID, Matrix4x4 value) => values[nameID] = value;
		public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
		public void SetTexture(int nameID, Texture value) => values[nameID] = value;
		internal void CopyTo(MaterialPropertyBlock other) { foreach (var kv in values) other.values[kv.Key] = kv.Value; }
	}

	public partial class Renderer : Component
	{
		Material[] m_Materials = new Material[0];
		MaterialPropertyBlock m_Block;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// This is always false because nothing is rendered. In Unity it is true while any camera
		/// draws the renderer.
		/// </summary>
		public bool isVisible => false;
		public int sortingOrder { get; set; }
		/// <summary>
		/// This is a zero-size box at the transform's position. Unity gives the world-space box
		/// around the rendered geometry.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);

		public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => m_Materials = new[] { value }; }
		public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])value.Clone(); }

		/// <summary>The first material, copied on first access as in Unity so changes stay on this renderer.</summary>
		public Material material
		{
			get { materials = materials; return sharedMaterial; }
			set => sharedMaterial = value;
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++)
					if (m_Materials[i] != null && !ownMaterials.Contains(m_Materials[i]))
						ownMaterials.Add(m_Materials[i] = new Material(m_Materials[i]));
				return (Material[])m_Materials.Clone();
			}
			set => m_Materials = (Material[])value.Clone();
		}

		readonly HashSet<Material> ownMaterials = new HashSet<Material>();

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			m_Block = properties == null ? null : new MaterialPropertyBlock();
			properties?.CopyTo(m_Block);
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			m_Block?.CopyTo(dest);
		}
	}

	public partial class MeshRenderer : Renderer { }

	public partial class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> blendWeights = new Dictionary<int, float>();

		public Mesh sharedMesh { get; set; }
		public float GetBlendShapeWeight(int index) => blendWeights.TryGetValue(index, out float w) ? w : 0f;
		public void SetBlendShapeWeight(int index, float value) => blendWeights[index] = value;

		/// <summary>Copies the shared mesh's shape into mesh (no skinning is computed).</summary>
		public void BakeMesh(Mesh mesh)
		{
			Mesh source = sharedMesh;
			mesh.Clear();
			if (source == null) return;
			mesh.vertices = source.vertices;
			mesh.triangles = source.triangles;
			mesh.normals = source.normals;
			mesh.uv = source.uv;
			mesh.RecalculateBounds();
		}
	}

	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public partial class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, value); }
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
		public Vector3 GetPosition(int index) => m_Positions[index];
		/// <summary>
		/// The given array replaces the stored points, so positionCount becomes its length. Unity
		/// keeps positionCount and fills only that many points.
		/// </summary>
		public void SetPositions(Vector3[] positions) { m_Positions = (Vector3[])positions.Clone(); }
		public void SetVertexCount(int count) => positionCount = count;
		public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
	}

	public partial class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public bool emitting { get; set; } = true;
		public void Clear() { }
	}

	public partial class Mesh : Object
	{
		/// <summary>
		/// Arrays are stored and returned as they are, so editing an array obtained here edits the
		/// mesh. Unity's getters and setters copy.
		/// </summary>
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int vertexCount => vertices.Length;
		public Bounds bounds { get; set; }
		public int blendShapeCount => 0;
		public string GetBlendShapeName(int shapeIndex) => throw new ArgumentOutOfRangeException(nameof(shapeIndex), "The mesh has no blend shapes.");
		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
		/// <summary>
		/// submesh is ignored and the whole triangle list is replaced. Unity sets only the
		/// triangles of that submesh.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh) => this.triangles = (int[])triangles.Clone();

		/// <summary>
		/// tangents and colors32 are left unchanged, whereas Unity's Clear removes all vertex data.
		/// </summary>
		public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; }
		/// <summary>
		/// Normals are left unchanged here. Unity computes them from the triangles.
		/// </summary>
		public void RecalculateNormals() { }

		/// <summary>The box around all vertices.</summary>
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = default; return; }
			var b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}
	}

	public partial class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// This returns the shared mesh itself. Unity's getter makes a copy on first access, so
		/// edits would not reach other users of the shared mesh.
		/// </summary>
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
		public Vector2 pivot { get; set; }
		public float pixelsPerUnit { get; set; } = 100f;
		/// <summary>
		/// The box is always centred at the origin, which ignores pivot. In Unity the pivot moves
		/// the centre.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
			=> new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool Create() => true;
		public void Release() { }
		public void SetGlobalShaderProperty(string propertyName) => Shader.SetGlobalTexture(propertyName, this);

		/// <summary>The target that drawing goes to; null is the screen.</summary>
		public static RenderTexture active { get; set; }

		/// <summary>
		/// This always makes a new texture, and ReleaseTemporary does nothing with it. Unity
		/// instead reuses released textures from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
			=> new RenderTexture(width, height, depthBuffer, format);
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public partial class Projector : Behaviour
	{
		public Material material { get; set; }
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public float fieldOfView { get; set; } = 60f;
		public float aspectRatio { get; set; } = 1f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 10f;
		public int ignoreLayers { get; set; }
	}

	public partial class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();

		public Camera() { all.Add(this); }

		public delegate void CameraCallback(Camera cam);
		public static CameraCallback onPreCull;

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main => Live().Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
		/// <summary>The camera rendering right now; none renders here.</summary>
		public static Camera current => null;
		public static Camera[] allCameras => Live().FindAll(c => c.isActiveAndEnabled).ToArray();

		// Cameras not yet destroyed (destroyed ones are dropped from the list).
		static List<Camera> Live()
		{
			all.RemoveAll(c => c == null);
			return all;
		}

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Shader replacementShader { get; private set; }
		public string replacementTag { get; private set; }

		/// <summary>Nothing is drawn here.</summary>
		public void Render() { }
		public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; this.replacementTag = replacementTag; }
		/// <summary>
		/// rect is ignored here. Unity scales pixelWidth and pixelHeight by the camera's viewport
		/// rect, so the results differ whenever rect is not the full view.
		/// </summary>
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect { get => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; }

		readonly List<KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>> commandBuffers = new List<KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>>();
		public int commandBufferCount => commandBuffers.Count;
		public void AddCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) => commandBuffers.Add(new KeyValuePair<Rendering.CameraEvent, Rendering.CommandBuffer>(evt, buffer));
		public void RemoveCommandBuffer(Rendering.CameraEvent evt, Rendering.CommandBuffer buffer) => commandBuffers.RemoveAll(kv => kv.Key == evt && kv.Value == buffer);
		public Rendering.CommandBuffer[] GetCommandBuffers(Rendering.CameraEvent evt) => commandBuffers.FindAll(kv => kv.Key == evt).ConvertAll(kv => kv.Value).ToArray();

		public Matrix4x4 cameraToWorldMatrix => transform.localToWorldMatrix * Matrix4x4.Scale(new Vector3(1f, 1f, -1f));

		// Half the view's height at distance z in front of the camera.
		float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;

		/// <summary>World point to viewport (0..1 across the view; z = distance in front of the camera).</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			float z = Vector3.Dot(d, transform.forward), h = HalfHeight(z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, z);
			return new Vector3(Vector3.Dot(d, transform.right) / (h * aspect) * 0.5f + 0.5f, Vector3.Dot(d, transform.up) / h * 0.5f + 0.5f, z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		/// <summary>Screen pixels (z = distance in front of the camera) to a world point.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			float x = (position.x / pixelWidth * 2f - 1f) * h * aspect, y = (position.y / pixelHeight * 2f - 1f) * h;
			return transform.position + transform.forward * position.z + transform.right * x + transform.up * y;
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
			return new Ray(near, far - near);
		}
	}

	public enum GradientMode { Blend, Fixed }

	public struct GradientColorKey
	{
		public Color color; public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha; public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	/// <summary>Colour and alpha keys blended over 0..1.</summary>
	[Serializable]
	public partial class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		public GradientMode mode { get; set; }


		public Color Evaluate(float time)
		{
			Color c = Sample(colorKeys, k => k.time, k => k.color, (a, b, t) => Color.Lerp(a, b, t), time);
			c.a = Sample(alphaKeys, k => k.time, k => k.alpha, Mathf.Lerp, time);
			return c;
		}

		T Sample<K, T>(K[] keys, Func<K, float> at, Func<K, T> value, Func<T, T, float, T> lerp, float time)
		{
			if (keys.Length == 0) return default;
			if (time <= at(keys[0])) return value(keys[0]);
			for (int i = 1; i < keys.Length; i++)
				if (time <= at(keys[i]))
				{
					if (mode == GradientMode.Fixed) return value(keys[i]);
					float span = at(keys[i]) - at(keys[i - 1]);
					return lerp(value(keys[i - 1]), value(keys[i]), span <= 0f ? 1f : (time - at(keys[i - 1])) / span);
				}
			return value(keys[keys.Length - 1]);
		}
	}

	/// <summary>Copies between render targets; with nothing drawn, only the target switch is kept.</summary>
	public static partial class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) => RenderTexture.active = dest;
		public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) => RenderTexture.active = dest;
	}

	public static partial class RenderSettings
	{
		public static bool fog { get; set; }
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
	}
}

namespace UnityEngine.Rendering
{
	public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeForwardOpaque = 4, AfterForwardOpaque = 5, BeforeImageEffectsOpaque = 6, AfterImageEffectsOpaque = 7, BeforeSkybox = 8, AfterSkybox = 9, BeforeForwardAlpha = 10, AfterForwardAlpha = 11, BeforeImageEffects = 12, AfterImageEffects = 13, AfterEverything = 14 }

	/// <summary>A list of drawing commands; recorded by name only, never executed.</summary>
	public partial class CommandBuffer : IDisposable
	{
		public string name { get; set; }
		public void Clear() { }
		public void Release() { }
		public void Dispose() { }

		public void Blit(Texture source, RenderTargetIdentifier dest) { }
		public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) { }
		public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { }
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
		public void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null) { }
		public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null) { }
		public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null) { }
		public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null) { }
		public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
		public void SetRenderTarget(RenderTargetIdentifier rt) { }
		public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0) { }
		public void ReleaseTemporaryRT(int nameID) { }
		public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
		public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
		public void SetGlobalVector(int nameID, Vector4 value) { }
		public void SetGlobalColor(int nameID, Color value) { }
	}

	public enum BuiltinRenderTextureType { CameraTarget = -1, None = 0, CurrentActive = 1 }

	/// <summary>Names a render target: a built-in one, a temporary one by id, or a texture.</summary>
	public struct RenderTargetIdentifier
	{
		public readonly BuiltinRenderTextureType type;
		public readonly int nameID;
		public readonly Texture texture;

		public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
		public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; this.nameID = nameID; texture = null; }
		public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
		public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; nameID = -1; texture = tex; }

		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
		public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
		public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(name);
		public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
	}
}
