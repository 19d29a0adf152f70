/*
 * Holds one shader property value, tagged with its kind and keyed by a property id. The type tag
 * chooses which one of the value fields is meaningful; the others keep the defaults passed by the
 * constructors. Set and SetGlobal write the value to a material or to global shader state, and Get
 * and GetGlobal take a snapshot of the current value. Read and Write serialize it as a byte tag,
 * an Int32 id, then only the payload for that tag.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.LegacyManagers;

namespace ZaldeLix.Rendering
{
	public struct ShaderValue
	{
		private ShaderValueType type;
		private int nameID;
		private Color colorValue;
		private float floatValue;
		private int intValue;
		private Matrix4x4 matrixValue;
		private Texture textureValue;
		private Vector4 vectorValue;


		public int NameID => nameID;

		public ShaderValueType Type => type;

		public Color Color => colorValue;

		public float Float => floatValue;

		public int Int => intValue;

		public Matrix4x4 Matrix => matrixValue;

		public Texture Texture => textureValue;

		public Vector4 Vector => vectorValue;


		/// <summary>
		/// C# overload resolution picks the tag: new ShaderValue(id, 1) becomes Int, new
		/// ShaderValue(id, 1f) becomes Float, and a Color argument takes the Color overload.
		/// </summary>
		public ShaderValue(int nameID, Color colorValue) 
			: this(nameID, ShaderValueType.Color, colorValue, 0.0f, 0, default(Matrix4x4), null, Vector4.zero)
		{

		}

		public ShaderValue(int nameID, float floatValue) 
			: this(nameID, ShaderValueType.Float, default(Color), floatValue, 0, default(Matrix4x4), null, Vector4.zero)
		{

		}

		public ShaderValue(int nameID, int intValue)
			: this(nameID, ShaderValueType.Int, default(Color), 0.0f, intValue, default(Matrix4x4), null, Vector4.zero)
		{

		}

		public ShaderValue(int nameID, Matrix4x4 matrixValue) 
			: this(nameID, ShaderValueType.Matrix, default(Color), 0.0f, 0, matrixValue, null, Vector4.zero)
		{

		}

		public ShaderValue(int nameID, Texture textureValue)
			: this(nameID, ShaderValueType.Texture, default(Color), 0.0f, 0, default(Matrix4x4), textureValue, Vector4.zero)
		{

		}

		public ShaderValue(int nameID, Vector4 vectorValue)
			: this(nameID, ShaderValueType.Vector, default(Color), 0.0f, 0, default(Matrix4x4), null, vectorValue)
		{

		}

		/// <summary>
		/// Every public constructor funnels through here, so each field is always assigned.
		/// </summary>
		private ShaderValue(int nameID, ShaderValueType type, Color colorValue, float floatValue, int intValue, Matrix4x4 matrixValue, Texture textureValue, Vector4 vectorValue)
		{
			this.nameID = nameID;
			this.type = type;
			this.colorValue = colorValue;
			this.floatValue = floatValue;
			this.intValue = intValue;
			this.matrixValue = matrixValue;
			this.textureValue = textureValue;
			this.vectorValue = vectorValue;
		}

		/// <summary>
		/// A type outside the six handled cases leaves the material untouched.
		/// </summary>
		public void Set(Material material)
		{
			switch (type)
			{
				case ShaderValueType.Color:
					material.SetColor(nameID, colorValue);
					break;
				case ShaderValueType.Float:
					material.SetFloat(nameID, floatValue);
					break;
				case ShaderValueType.Int:
					material.SetInt(nameID, intValue);
					break;
				case ShaderValueType.Matrix:
					material.SetMatrix(nameID, matrixValue);
					break;
				case ShaderValueType.Texture:
					material.SetTexture(nameID, textureValue);
					break;
				case ShaderValueType.Vector:
					material.SetVector(nameID, vectorValue);
					break;
			}
		}

		/// <summary>
		/// Same dispatch as Set, but the value goes to the global property with this id instead of
		/// one material.
		/// </summary>
		public void SetGlobal()
		{
			switch (type)
			{
				case ShaderValueType.Color:
					Shader.SetGlobalColor(nameID, colorValue);
					break;
				case ShaderValueType.Float:
					Shader.SetGlobalFloat(nameID, floatValue);
					break;
				case ShaderValueType.Int:
					Shader.SetGlobalInt(nameID, intValue);
					break;
				case ShaderValueType.Matrix:
					Shader.SetGlobalMatrix(nameID, matrixValue);
					break;
				case ShaderValueType.Texture:
					Shader.SetGlobalTexture(nameID, textureValue);
					break;
				case ShaderValueType.Vector:
					Shader.SetGlobalVector(nameID, vectorValue);
					break;
			}
		}

		/// <summary>
		/// Builds a new value from the material's current property, so later changes to the
		/// material do not affect it; an unhandled type gives default(ShaderValue).
		/// </summary>
		public static ShaderValue Get(Material material, int hash, ShaderValueType type)
		{
			switch (type)
			{
				case ShaderValueType.Color:
					return new ShaderValue(hash, material.GetColor(hash));
				case ShaderValueType.Float:
					return new ShaderValue(hash, material.GetFloat(hash));
				case ShaderValueType.Int:
					return new ShaderValue(hash, material.GetInt(hash));
				case ShaderValueType.Matrix:
					return new ShaderValue(hash, material.GetMatrix(hash));
				case ShaderValueType.Texture:
					return new ShaderValue(hash, material.GetTexture(hash));
				case ShaderValueType.Vector:
					return new ShaderValue(hash, material.GetVector(hash));
				default:
					return default(ShaderValue);
			}
		}

		/// <summary>
		/// Reads global shader state the same way Get reads a material, with the same default for
		/// unhandled types.
		/// </summary>
		public static ShaderValue GetGlobal(int hash, ShaderValueType type)
		{
			switch (type)
			{
				case ShaderValueType.Color:
					return new ShaderValue(hash, Shader.GetGlobalColor(hash));
				case ShaderValueType.Float:
					return new ShaderValue(hash, Shader.GetGlobalFloat(hash));
				case ShaderValueType.Int:
					return new ShaderValue(hash, Shader.GetGlobalInt(hash));
				case ShaderValueType.Matrix:
					return new ShaderValue(hash, Shader.GetGlobalMatrix(hash));
				case ShaderValueType.Texture:
					return new ShaderValue(hash, Shader.GetGlobalTexture(hash));
				case ShaderValueType.Vector:
					return new ShaderValue(hash, Shader.GetGlobalVector(hash));
				default:
					return default(ShaderValue);
			}
		}

		public static ShaderValue Read(IReader reader)
		{
			// The byte is cast without a range check; values outside the handled cases reach the
			// default branch.
			var type = (ShaderValueType)reader.ReadByte();
			// The id is consumed before the switch, matching Write, which emits it for every tag.
			var nameID = reader.ReadInt32();

			switch (type)
			{
				case ShaderValueType.Color:
					return new ShaderValue(nameID, reader.ReadColor());
				case ShaderValueType.Float:
					return new ShaderValue(nameID, reader.ReadSingle());
				case ShaderValueType.Int:
					return new ShaderValue(nameID, reader.ReadInt32());
				case ShaderValueType.Matrix:
					return new ShaderValue(nameID, reader.ReadMatrix());
				case ShaderValueType.Texture:
					// Textures are not stored inline; ReferenceManager reads the reference and
					// must match ReferenceManager.Write.
					return new ShaderValue(nameID, ReferenceManager.ReadTexture(reader));
				case ShaderValueType.Vector:
					return new ShaderValue(nameID, reader.ReadVector4());
				// Write emits no payload for an unhandled tag, so returning without reading more
				// keeps the stream aligned.
				default:
					return default(ShaderValue);
			}
		}

		public void Write(IWriter writer)
		{
			// The tag goes out as one byte, so an enum value above 255 would not read back
			// unchanged.
			writer.WriteByte((int)type);
			// nameID is an int, so this picks the Int32 overload that ReadInt32 expects.
			writer.Write(nameID);

			switch (type)
			{
				case ShaderValueType.Color:
					writer.Write(colorValue);
					break;
				case ShaderValueType.Float:
					// The float overload is chosen here, which matches ReadSingle on the way back.
					writer.Write(floatValue);
					break;
				case ShaderValueType.Int:
					writer.Write(intValue);
					break;
				case ShaderValueType.Matrix:
					writer.Write(matrixValue);
					break;
				case ShaderValueType.Texture:
					ReferenceManager.Write(writer, textureValue);
					break;
				case ShaderValueType.Vector:
					writer.Write(vectorValue);
					break;
			}
		}
	}
}
