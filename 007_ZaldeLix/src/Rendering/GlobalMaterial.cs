/*
 * Lets code written against BaseMaterial read and write global shader state instead of one
 * material's properties. Reads go to the Shader.GetGlobal getters and writes go through
 * ShaderValue.SetGlobal, so a value set here is shared by shaders globally rather than stored on a
 * material. Every operation that needs a concrete material, including blitting, drawing, pass
 * count and render queue, throws NotSupportedException. Because of this, an instance cannot be
 * handed to the IMaterial overloads in CommandBufferExtensions.
 */
using System;
using UnityEngine.Rendering;

using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace ZaldeLix.Rendering {

    public class GlobalMaterial : BaseMaterial {

        #region Properties 
		/// <summary>
		/// Global state has no single shader behind it, so pass and queue queries throw instead of
		/// returning a number.
		/// </summary>
		public override int PassCount { get { throw new NotSupportedException(); } }
		public override int RenderQueue { get { throw new NotSupportedException(); } }
		#endregion

		/// <summary>
		/// Every blit and draw override throws, because recording a draw needs a concrete Material
		/// to bind.
		/// </summary>
		public override void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination) {
			throw new NotSupportedException();
		}

		public override void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination, int pass) {
			throw new NotSupportedException();
		}

		public override void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination) {
			throw new NotSupportedException();
		}

		public override void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, int pass) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawMesh(CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 matrix, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, MaterialPropertyBlock properties = null) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawMeshInstancedIndirect(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawProcedural(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawProceduralIndirect(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null) {
			throw new NotSupportedException();
		}

		public override void CommandBufferDrawRenderer(CommandBuffer commandBuffer, Renderer renderer, int submeshIndex = 0, int shaderPass = -1) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Every ID is reported as present because the global namespace has no declared property
		/// list, so this cannot be used to detect unset values.
		/// </summary>
		public override bool HasProperty(int nameID) {
			return true;
		}

		protected override Color InternalGetColor(int nameID) {
			return Shader.GetGlobalColor(nameID);
		}

		protected override float InternalGetFloat(int nameID) {
			return Shader.GetGlobalFloat(nameID);
		}

		protected override int InternalGetInt(int nameID) {
			return Shader.GetGlobalInt(nameID);
		}

		protected override Matrix4x4 InternalGetMatrix(int nameID) {
			return Shader.GetGlobalMatrix(nameID);
		}

		protected override Texture InternalGetTexture(int nameID) {
			return Shader.GetGlobalTexture(nameID);
		}

		protected override Vector4 InternalGetVector(int nameID) {
			return Shader.GetGlobalVector(nameID);
		}

		/// <summary>
		/// The ShaderValue applies itself, so its own type decides how the value is written
		/// globally.
		/// </summary>
		protected override void InternalSetShaderValue(ShaderValue shaderValue) {
			shaderValue.SetGlobal();
		}
	}
}
