/*
 * Wraps a single Unity Material behind the BaseMaterial interface, forwarding command buffer blits
 * and draws, pass and queue queries, and typed property reads straight to that material. Property
 * writes go through a ShaderValue that applies itself to the material. The wrapper can own its
 * material: Dispose destroys it. That also affects any wrapper made with the copy constructor,
 * because that constructor shares the same Material, while Clone creates an independent copy.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaldeLix.Rendering
{
    public class MaterialWrapper : BaseMaterial, IDisposable
    {
        /// <summary>
        /// Every override reads this at call time, so changes to the material show up immediately;
        /// only the constructors assign it.
        /// </summary>
        private Material material;

        /// <summary>
        /// Shares the source wrapper's Material reference instead of copying it, and passes the
        /// source wrapper to the base constructor as well.
        /// </summary>
        public MaterialWrapper(MaterialWrapper materialWrapper) : base(materialWrapper)
        {
            material = materialWrapper.material;
        }

        /// <summary>
        /// Wraps the given material directly; the base class is built with its parameterless
        /// constructor.
        /// </summary>
        public MaterialWrapper(Material material)
        {
            this.material = material;
        }

        public override int PassCount
        {
            get
            {
                return material.passCount;
            }
        }

        public override int RenderQueue
        {
            get
            {
                return material.renderQueue;
            }
        }

        /// <summary>
        /// new Material(material) copies the shader and property values, so the clone can be
        /// changed and disposed without touching this wrapper's material.
        /// </summary>
        public MaterialWrapper Clone()
        {
            return new MaterialWrapper(new Material(material));
        }

        public override void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination)
        {
            commandBuffer.Blit(source, destination, material);
        }

        /// <summary>
        /// The pass overloads forward an explicit shader pass index, while the pass-less overloads
        /// leave pass selection to CommandBuffer.Blit's default.
        /// </summary>
        public override void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination, int pass)
        {
            commandBuffer.Blit(source, destination, material, pass);
        }

        public override void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination)
        {
            commandBuffer.Blit(source, destination, material);
        }

        public override void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, int pass)
        {
            commandBuffer.Blit(source, destination, material, pass);
        }

        public override void CommandBufferDrawMesh(CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 matrix, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null)
        {
            commandBuffer.DrawMesh(mesh, matrix, material, submeshIndex, shaderPass, properties);
        }

        public override void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null)
        {
            commandBuffer.DrawMeshInstanced(mesh, submeshIndex, material, shaderPass, matrices, count, properties);
        }

        /// <summary>
        /// Draws one instance per matrix by passing matrices.Length as the count; the other
        /// overload lets the caller draw only the first count entries.
        /// </summary>
        public override void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, MaterialPropertyBlock properties = null)
        {
            commandBuffer.DrawMeshInstanced(mesh, submeshIndex, material, shaderPass, matrices, matrices.Length, properties);
        }

        public override void CommandBufferDrawMeshInstancedIndirect(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null)
        {
            commandBuffer.DrawMeshInstancedIndirect(mesh, submeshIndex, material, shaderPass, bufferWithArgs, argsOffset, properties);
        }

        public override void CommandBufferDrawProcedural(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null)
        {
            commandBuffer.DrawProcedural(matrix, material, shaderPass, topology, vertexCount, instanceCount, properties);
        }

        public override void CommandBufferDrawProceduralIndirect(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null)
        {
            commandBuffer.DrawProceduralIndirect(matrix, material, shaderPass, topology, bufferWithArgs, argsOffset, properties);
        }

        public override void CommandBufferDrawRenderer(CommandBuffer commandBuffer, Renderer renderer, int submeshIndex = 0, int shaderPass = -1)
        {
            commandBuffer.DrawRenderer(renderer, material, submeshIndex, shaderPass);
        }

        /// <summary>
        /// Destroys the wrapped material, including one shared with copy-constructed wrappers; an
        /// unassigned material is skipped.
        /// </summary>
        public void Dispose()
        {
            if (material == null)
            {
                return;
            }
            UnityEngine.Object.Destroy(material);
        }

        public override bool HasProperty(int nameID)
        {
            return material.HasProperty(nameID);
        }

        /// <summary>
        /// These protected overrides read straight from the material on every call, with no caching
        /// in this class.
        /// </summary>
        protected override Color InternalGetColor(int nameID)
        {
            return material.GetColor(nameID);
        }

        protected override float InternalGetFloat(int nameID)
        {
            return material.GetFloat(nameID);
        }

        protected override int InternalGetInt(int nameID)
        {
            return material.GetInt(nameID);
        }

        protected override Matrix4x4 InternalGetMatrix(int nameID)
        {
            return material.GetMatrix(nameID);
        }

        protected override Texture InternalGetTexture(int nameID)
        {
            return material.GetTexture(nameID);
        }

        protected override Vector4 InternalGetVector(int nameID)
        {
            return material.GetVector(nameID);
        }

        /// <summary>
        /// The value writes itself into the material, so this class needs no setter for each
        /// property type.
        /// </summary>
        protected override void InternalSetShaderValue(ShaderValue shaderValue)
        {
            shaderValue.Set(material);
        }
    }
}
