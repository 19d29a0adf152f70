/*
 * Keeps a per-instance record of the shader properties set through it, on top of a material
 * reached only through the abstract Internal getters and InternalSetShaderValue. This record lets
 * changes be saved, restored and undone. Each setter first records the new value, capturing the
 * material's current value as a default the first time a property is touched, and then pushes the
 * value to the material. Getters return a recorded value of the matching type and otherwise ask
 * the material. GetState writes the recorded values in the order they were first set. SetState
 * undoes recorded changes by restoring defaults, then reads and reapplies a saved list, while
 * SetDefaultState restores the defaults without reading anything.
 */
using ZaldeLix.State;
using ZaldeLix.Utility;
using PropertyHash = System.Int32;
using System.Collections.Generic;
using UnityEngine;

namespace ZaldeLix.Rendering
{
    public abstract class BaseMaterial : IMaterial, IState
    {
        protected const string COLOR = "_Color";
        protected const string MAIN_TEXTURE = "_MainTex";
		/// <summary>
		/// Appended to a texture property name to form the name of its scale/translate vector; for
		/// example "_MainTex" + "_ST" gives "_MainTex_ST".
		/// </summary>
		protected const string SCALE_TRANSLATE = "_ST";
        protected const string MAIN_TEXTURE_SCALE_TRANSLATE = "_MainTex_ST";
        protected static readonly int COLOR_HASH;
        protected static readonly int MAIN_TEXTURE_HASH;
        protected static readonly int MAIN_TEXTURE_SCALE_TRANSLATE_HASH;
        /// <summary>
        /// Maps a property ID to the position of its current value in shaderValues; an entry is
        /// added only on the first set of that ID after a clear.
        /// </summary>
        protected Dictionary<int, int> hashToIndex;
        /// <summary>
        /// Latest value per property, in the order each property was first set since the last
        /// clear; GetState serializes this list as is.
        /// </summary>
        protected List<ShaderValue> shaderValues;
        /// <summary>
        /// One entry per property set since the last SetState, which restores and clears it, so a
        /// reset can restore every property changed since then.
        /// </summary>
        protected List<ShaderValue> defaultShaderValues;

        public abstract int PassCount { get; }

        public abstract int RenderQueue { get; }

        /// <summary>
        /// Resolves the fixed property IDs once, so the Color, MainTexture and texture offset/scale
        /// accessors avoid string lookups on every call.
        /// </summary>
        static BaseMaterial()
        {
            COLOR_HASH = Shader.PropertyToID(COLOR);
            MAIN_TEXTURE_HASH = Shader.PropertyToID(MAIN_TEXTURE);
            MAIN_TEXTURE_SCALE_TRANSLATE_HASH = Shader.PropertyToID(MAIN_TEXTURE_SCALE_TRANSLATE);
        }

        /// <summary>
        /// All three records start null and are created lazily by StoreShaderValue, so every reader
        /// checks for null before use.
        /// </summary>
        public BaseMaterial()
        {
            this.hashToIndex = null;
            this.shaderValues = null;
            this.defaultShaderValues = null;
        }

        /// <summary>
        /// Builds new collections from the source's contents, so adding or replacing entries on one
        /// instance leaves the other's records unchanged.
        /// </summary>
        public BaseMaterial(BaseMaterial baseMaterial)
        {
            this.hashToIndex = baseMaterial.hashToIndex == null ? null : new Dictionary<int, int>(baseMaterial.hashToIndex);
            this.shaderValues = baseMaterial.shaderValues == null ? null : new List<ShaderValue>(baseMaterial.shaderValues);
            this.defaultShaderValues = baseMaterial.defaultShaderValues == null ? null : new List<ShaderValue>(baseMaterial.defaultShaderValues);
        }

        public Color Color
        {
            get => GetColor(COLOR_HASH);
            set => SetColor(COLOR_HASH, value);
        }

        public Texture MainTexture
        {
            get => GetTexture(MAIN_TEXTURE_HASH);
            set => SetTexture(MAIN_TEXTURE_HASH, value);
        }


        /// <summary>
        /// Offset is the zw half of the _MainTex_ST vector and scale is its xy half; for (2, 2,
        /// 0.5, 0) the scale is (2, 2) and the offset is (0.5, 0).
        /// </summary>
        public Vector2 MainTextureOffset
        {
            get => GetSTTranslate(MAIN_TEXTURE_SCALE_TRANSLATE_HASH);
            set => SetSTTranslate(MAIN_TEXTURE_SCALE_TRANSLATE_HASH, value);
        }

        public Vector2 MainTextureScale
        {
            get => GetSTScale(MAIN_TEXTURE_SCALE_TRANSLATE_HASH);
            set => SetSTScale(MAIN_TEXTURE_SCALE_TRANSLATE_HASH, value);
        }

        /// <summary>
        /// A recorded value wins only when its type matches the request; for example, a property
        /// recorded as Float but read with GetColor falls through to InternalGetColor.
        /// </summary>
        public Color GetColor(int nameID) => GetShaderValue(nameID, ShaderValueType.Color, out ShaderValue shaderValue) ? shaderValue.Color : InternalGetColor(nameID);
        public float GetFloat(int nameID) => GetShaderValue(nameID, ShaderValueType.Float, out ShaderValue shaderValue) ? shaderValue.Float : InternalGetFloat(nameID);
        public int GetInt(int nameID) => GetShaderValue(nameID, ShaderValueType.Int, out ShaderValue shaderValue) ? shaderValue.Int : InternalGetInt(nameID);
        public Matrix4x4 GetMatrix(int nameID) => GetShaderValue(nameID, ShaderValueType.Matrix, out ShaderValue shaderValue) ? shaderValue.Matrix : InternalGetMatrix(nameID);

        public Texture GetTexture(int nameID) => GetShaderValue(nameID, ShaderValueType.Texture, out ShaderValue shaderValue) ? shaderValue.Texture : InternalGetTexture(nameID);

        public Vector2 GetTextureOffset(string propertyName)
        {
            // Rebuilds and hashes the "_ST" name on each call, unlike the main-texture accessors,
            // which use the precomputed hash.
            PropertyHash stPropertyEncoding = Shader.PropertyToID(propertyName + SCALE_TRANSLATE);
            return GetSTTranslate(stPropertyEncoding);
        }

        public Vector2 GetTextureScale(string propertyName)
        {
            PropertyHash stPropertyEncoding = Shader.PropertyToID(propertyName + SCALE_TRANSLATE);
            return GetSTScale(stPropertyEncoding);
        }

        public Vector4 GetVector(int nameID) => GetShaderValue(nameID, ShaderValueType.Vector, out ShaderValue shaderValue) ? shaderValue.Vector : InternalGetVector(nameID);

        private Vector2 GetSTScale(int nameID)
        {
            // Reads through GetVector, so a recorded value takes precedence over the material's
            // own.
            Vector4 scaleAndTranslate = GetVector(nameID);
            return scaleAndTranslate.xy();
        }

        private Vector2 GetSTTranslate(int nameID)
        {
            Vector4 scaleAndTranslate = GetVector(nameID);
            return scaleAndTranslate.zw();
        }

        /// <summary>
        /// StoreShaderValue must run before InternalSetShaderValue: on a first set it reads the
        /// material's current value as the default, and reversing the order would capture the new
        /// value instead.
        /// </summary>
        public void SetColor(int nameID, Color color)
        {
            var shaderValue = new ShaderValue(nameID, color);
            StoreShaderValue(shaderValue);
            InternalSetShaderValue(shaderValue);
        }

        public void SetFloat(int nameID, float value)
        {
            var shaderValue = new ShaderValue(nameID, value);
            StoreShaderValue(shaderValue);
            InternalSetShaderValue(shaderValue);
        }

        public void SetInt(int nameID, int value)
        {
            var shaderValue = new ShaderValue(nameID, value);
            StoreShaderValue(shaderValue);
            InternalSetShaderValue(shaderValue);
        }

        public void SetMatrix(int nameID, Matrix4x4 matrix)
        {
            var shaderValue = new ShaderValue(nameID, matrix);
            StoreShaderValue(shaderValue);
            InternalSetShaderValue(shaderValue);
        }

        public void SetTexture(int nameID, Texture texture)
        {
            var shaderValue = new ShaderValue(nameID, texture);
            StoreShaderValue(shaderValue);
            InternalSetShaderValue(shaderValue);
        }

        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            PropertyHash stPropertyEncoding = Shader.PropertyToID(propertyName + SCALE_TRANSLATE);
            SetSTTranslate(stPropertyEncoding, offset);
        }

        /// <summary>
        /// Reads the whole vector and rewrites only zw, keeping the scale; for example, stored (2,
        /// 2, 0, 0) with offset (0.1, 0.2) becomes (2, 2, 0.1, 0.2).
        /// </summary>
        private void SetSTTranslate(int nameID, Vector2 offset)
        {
            Vector4 scaleAndTranslate = GetVector(nameID);
            SetVector(nameID, new Vector4(scaleAndTranslate.x, scaleAndTranslate.y, offset.x, offset.y));
        }

        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            PropertyHash stPropertyEncoding = Shader.PropertyToID(propertyName + SCALE_TRANSLATE);
            SetSTScale(stPropertyEncoding, scale);
        }

        /// <summary>
        /// Reads the whole vector and rewrites only xy, keeping the translate.
        /// </summary>
        private void SetSTScale(int nameID, Vector2 scale)
        {
            Vector4 scaleAndTranslate = GetVector(nameID);
            SetVector(nameID, new Vector4(scale.x, scale.y, scaleAndTranslate.z, scaleAndTranslate.w));
        }


        public void SetVector(int nameID, Vector4 vector)
        {
            var shaderValue = new ShaderValue(nameID, vector);
            StoreShaderValue(shaderValue);
            InternalSetShaderValue(shaderValue);
        }
 
        /// <summary>
        /// Records are keyed by property ID alone. A later set with a different type replaces the
        /// value, but the default captured on the first set keeps the type of that first set.
        /// </summary>
        private void StoreShaderValue(ShaderValue value)
        {
            if (hashToIndex == null)
            {
                hashToIndex = new Dictionary<PropertyHash, int>();
            }

            if (shaderValues == null)
            {
                shaderValues = new List<ShaderValue>(1);
            }

            if (defaultShaderValues == null)
            {
                defaultShaderValues = new List<ShaderValue>(1);
            }

            if (!hashToIndex.TryGetValue(value.NameID, out int index))
            {
                // Captured from the material before the caller applies the new value, so it holds
                // what the property was before this instance first touched it.
                defaultShaderValues.Add(GetShaderValue(value.NameID, value.Type));
                shaderValues.Add(value);
                hashToIndex.Add(value.NameID, shaderValues.Count - 1);
            }
            else
            {
                shaderValues[index] = value;
            }
        }

        /// <summary>
        /// Reads the material's current value into a ShaderValue of the requested type; a type not
        /// listed in the switch yields the default ShaderValue.
        /// </summary>
        private ShaderValue GetShaderValue(int nameID, ShaderValueType type)
        {
            switch (type)
            {
                case ShaderValueType.Color:
                    return new ShaderValue(nameID, InternalGetColor(nameID));
                case ShaderValueType.Float:
                    return new ShaderValue(nameID, InternalGetFloat(nameID));
                case ShaderValueType.Int:
                    return new ShaderValue(nameID, InternalGetInt(nameID));
                case ShaderValueType.Matrix:
                    return new ShaderValue(nameID, InternalGetMatrix(nameID));
                case ShaderValueType.Texture:
                    return new ShaderValue(nameID, InternalGetTexture(nameID));
                case ShaderValueType.Vector:
                    return new ShaderValue(nameID, InternalGetVector(nameID));
            }
            return default;
        }

		protected abstract Color InternalGetColor(int nameID);
        protected abstract float InternalGetFloat(int nameID);
        protected abstract int InternalGetInt(int nameID);

        protected abstract Matrix4x4 InternalGetMatrix(int nameID);

        protected abstract Texture InternalGetTexture(int nameID);

        protected abstract Vector4 InternalGetVector(int nameID);

        public abstract bool HasProperty(int nameID);

        /// <summary>
        /// Returns false on a null or missing record as well as on a type mismatch, which sends
        /// callers to the material's own value.
        /// </summary>
        private bool GetShaderValue(int nameID, ShaderValueType type, out ShaderValue value)
        {
            value = default;

            if (hashToIndex == null)
            {
                return false;
            }

            if (!hashToIndex.TryGetValue(nameID, out int index))
            {
                return false;
            }

            if (shaderValues[index].Type != type)
            {
                return false;
            }

            value = shaderValues[index];
			return true;
        }

        public void SetState(IReader reader)
        {
            // Restoring every default and then clearing all three records lets StoreShaderValue
            // rebuild the indices from zero and capture the defaults again from the restored material.
            if (defaultShaderValues != null)
            {
                // Puts back each property changed since the last SetState before the saved values
                // are applied, so properties absent from the saved list end up at their pre-change
                // values.
                for (int i = 0; i < defaultShaderValues.Count; i++)
                {
                    InternalSetShaderValue(defaultShaderValues[i]);
                }
                defaultShaderValues.Clear();
            }
            if (shaderValues != null)
            {
                shaderValues.Clear();
            }
            if (hashToIndex != null)
            {
                hashToIndex.Clear();
            }

            // The count is a single byte, matching GetState's WriteByte.
            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                var shaderValue = ShaderValue.Read(reader);
                // Replays each value through the normal store-then-apply path, which also captures
                // the restored material's value as the new default.
                StoreShaderValue(shaderValue);
                InternalSetShaderValue(shaderValue);
            }

            if (defaultShaderValues != null)
            {
                for (int i = 0; i < defaultShaderValues.Count; i++)
                {
                    if (!hashToIndex.ContainsKey(defaultShaderValues[i].NameID))
                    {
                        InternalSetShaderValue(defaultShaderValues[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves defaultShaderValues in place, so a later SetState or SetDefaultState restores
        /// those defaults again.
        /// </summary>
        public void SetDefaultState()
        {
            if (shaderValues != null)
            {
                shaderValues.Clear();
            }
            if (hashToIndex != null)
            {
                hashToIndex.Clear();
            }
            if (defaultShaderValues != null)
            {
                for (int i = 0; i < defaultShaderValues.Count; i++)
                {
                    InternalSetShaderValue(defaultShaderValues[i]);
                }
            }
        }

        protected abstract void InternalSetShaderValue(ShaderValue shaderValue);

        /// <summary>
        /// Writes a byte count followed by each recorded value in first-set order, which is the
        /// layout SetState reads back; an instance with nothing set writes a count of zero.
        /// </summary>
        public void GetState(IWriter writer)
        {
            int count = shaderValues != null ? shaderValues.Count : 0;
            writer.WriteByte(count);
            for (int i = 0; i < count; i++)
            {
                shaderValues[i].Write(writer);
            }
        }

    	/// <summary>
    	/// The blit and draw entry points are left entirely to subclasses; the base class adds no
    	/// state for them.
    	/// </summary>
    	public abstract void CommandBufferBlit(UnityEngine.Rendering.CommandBuffer commandBuffer, Texture source, UnityEngine.Rendering.RenderTargetIdentifier destination);

    	public abstract void CommandBufferBlit(UnityEngine.Rendering.CommandBuffer commandBuffer, Texture source, UnityEngine.Rendering.RenderTargetIdentifier destination, int pass);
    	
    	public abstract void CommandBufferBlit(UnityEngine.Rendering.CommandBuffer commandBuffer, UnityEngine.Rendering.RenderTargetIdentifier source, UnityEngine.Rendering.RenderTargetIdentifier destination);

    	public abstract void CommandBufferBlit(UnityEngine.Rendering.CommandBuffer commandBuffer, UnityEngine.Rendering.RenderTargetIdentifier source, UnityEngine.Rendering.RenderTargetIdentifier destination, int pass);
    	

	    public abstract void CommandBufferDrawMesh(UnityEngine.Rendering.CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 matrix, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null);
	
	    public abstract void CommandBufferDrawMeshInstanced(UnityEngine.Rendering.CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null);

	    public abstract void CommandBufferDrawMeshInstanced(UnityEngine.Rendering.CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, MaterialPropertyBlock properties = null);
	
	    public abstract void CommandBufferDrawMeshInstancedIndirect(UnityEngine.Rendering.CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null);

	    public abstract void CommandBufferDrawProcedural(UnityEngine.Rendering.CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null);
	
	    public abstract void CommandBufferDrawProceduralIndirect(UnityEngine.Rendering.CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null);

	    public abstract void CommandBufferDrawRenderer(UnityEngine.Rendering.CommandBuffer commandBuffer, Renderer renderer, int submeshIndex = 0, int shaderPass = -1);
    }
}
