/*
 * Supplies cached shader property IDs, a lazily built blit-copy material and two quad meshes, plus
 * extension methods on CommandBuffer that record global shader values, clears, quad draws and
 * IMaterial-based draws. Each cached value is created the first time its property getter runs and
 * is then reused by later calls. The clear overloads that take a render target bind it first, then
 * delegate to the target-less overloads, which turn a CommandBufferClearMode into separate depth
 * and colour flags. The IMaterial overloads hand the buffer to the material so that the material
 * records the command itself.
 */
using UnityEngine;
using UnityEngine.Rendering;
using ZaldeLix.Utility;

namespace ZaldeLix.Rendering {
	public static class CommandBufferExtensions {

		#region Constants
		/// <summary>
		/// These are shader property names, and the matching integer IDs below are resolved once
		/// from these strings.
		/// </summary>
		public const string MAIN_TEX_NAME = "_MainTex";
		public const string MAIN_TEX_ST_NAME = "_MainTex_ST";
		public const string COLOR_NAME = "_Color";
		public const string BLUR_OFFSETS_NAME = "_BlurOffsets";

		/// <summary>
		/// This shader is looked up with Shader.Find, so it must be available at runtime or the
		/// lookup yields null.
		/// </summary>
		public const string BLIT_COPY_SHADER_NAME = "Hidden/Command Buffer/BlitCopy";
		#endregion

		#region Utilities
		/// <summary>
		/// Each field stays null until its property getter first runs Shader.PropertyToID, and the
		/// ID is reused after that.
		/// </summary>
		private static int? MAIN_TEX;
		private static int? MAIN_TEX_ST;
		private static int? COLOR;
		private static int? BLUR_OFFSETS;

		/// <summary>
		/// These meshes are built on first use by Quad and FlippedQuad. Unity's overloaded null
		/// check also rebuilds a mesh whose object was destroyed.
		/// </summary>
		private static Mesh QUAD = null;
		private static Mesh FLIPPED_QUAD = null;

		private static Shader BLIT_COPY_SHADER = null;
		private static Material BLIT_COPY_MATERIAL = null;


		public static int MainTexture { get {
				if (!MAIN_TEX.HasValue) {
					MAIN_TEX = Shader.PropertyToID(MAIN_TEX_NAME);
				}
				return MAIN_TEX.Value;
			} }

		public static Shader BlitCopyShader { get {
				// A failed Shader.Find leaves the field null, so every later access repeats the
				// lookup.
				if (BLIT_COPY_SHADER == null) {
					BLIT_COPY_SHADER = Shader.Find(BLIT_COPY_SHADER_NAME);
				}
				return BLIT_COPY_SHADER;
			} }

		public static Material BlitCopyMaterial { get {
				if (BLIT_COPY_MATERIAL == null) {
					// This comparison uses Unity's overloaded ==, so a destroyed material also
					// counts as null and is replaced by a new one built from BlitCopyShader.
					BLIT_COPY_MATERIAL = new Material(BlitCopyShader);
				}
				return BLIT_COPY_MATERIAL;
			} }

		public static int MainTextureScaleTranslation { get {
				if (!MAIN_TEX_ST.HasValue) {
					MAIN_TEX_ST = Shader.PropertyToID(MAIN_TEX_ST_NAME);
				}
				return MAIN_TEX_ST.Value;
			} }

		public static int Color { get {
				if (!COLOR.HasValue) {
					COLOR = Shader.PropertyToID(COLOR_NAME);
				}
				return COLOR.Value;
			} }

		public static int BlurOffsets { get {
				if (!BLUR_OFFSETS.HasValue) {
					BLUR_OFFSETS = Shader.PropertyToID(BLUR_OFFSETS_NAME);
				}
				return BLUR_OFFSETS.Value;
			} }

		public static Mesh Quad { get {
				if (QUAD == null) {
					QUAD = CommandBufferBase.CreateQuad(QuadMode.Default);
				}
				return QUAD;
			} }

		public static Mesh FlippedQuad { get {
				if (FLIPPED_QUAD == null) {
					FLIPPED_QUAD = CommandBufferBase.CreateQuad(QuadMode.HorizontalFlip);
				}
				return FLIPPED_QUAD;
			} }

		/// <summary>
		/// Any value other than HorizontalFlip falls through to the default quad.
		/// </summary>
		public static Mesh GetQuad(QuadMode quadMode) {
			switch (quadMode) {
				case QuadMode.HorizontalFlip:
					return FlippedQuad;
				case QuadMode.Default:
				default:
					return Quad;
			}
		}
		#endregion

		#region Pseudo Extensions
		public static void SetMainTexture(this CommandBuffer commandBuffer, RenderTargetIdentifier texture) {
			commandBuffer.SetGlobalTexture(MainTexture, texture);
		}


		/// <summary>
		/// Scale goes into xy and translation into zw, the layout Unity uses for _ST vectors. For
		/// example, scale (2, 1) with translation (0.5, 0) is sent as (2, 1, 0.5, 0).
		/// </summary>
		public static void SetMainTextureScaleTranslation(this CommandBuffer commandBuffer, Vector2 scale, Vector2 translation) {
			commandBuffer.SetGlobalVector(MainTextureScaleTranslation, new Vector4(scale.x, scale.y, translation.x, translation.y));
		}

		public static void SetMainTextureScaleTranslation(this CommandBuffer commandBuffer, Vector4 scaleAndTranslation) {
			commandBuffer.SetGlobalVector(MainTextureScaleTranslation, scaleAndTranslation);
		}

		public static void SetColor(this CommandBuffer commandBuffer, Color color) {
			commandBuffer.SetGlobalColor(Color, color);
		}

		/// <summary>
		/// The Vector2 widens to a Vector4 with z and w set to zero.
		/// </summary>
		public static void SetBlurOffsets(this CommandBuffer commandBuffer, Vector2 blurOffsets) {
			commandBuffer.SetGlobalVector(BlurOffsets, blurOffsets);
		}

		/// <summary>
		/// The offsets are set before the blit is recorded, and the buffer runs commands in
		/// recorded order, so the material reads these offsets during this blit. A later
		/// SetBlurOffsets call replaces them for the blits that follow it.
		/// </summary>
		public static void BlitMultiTap(this CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, Material material, Vector2 offsets, QuadMode quadMode = QuadMode.Default) {
			SetBlurOffsets(commandBuffer, offsets);
			commandBuffer.Blit(source, destination, material);
		}

		/// <summary>
		/// The target is bound first so that the clear recorded next applies to it. When only a
		/// mode is given, colour clears to white and depth clears to 1.
		/// </summary>
		public static void ClearRenderTarget(this CommandBuffer commandBuffer, RenderTargetIdentifier renderTarget, CommandBufferClearMode clearMode = CommandBufferClearMode.DepthAndColor, float depth = 1f) {
			commandBuffer.SetRenderTarget(renderTarget);
			ClearRenderTarget(commandBuffer, clearMode, UnityEngine.Color.white, depth);
		}

		public static void ClearRenderTarget(this CommandBuffer commandBuffer, RenderTargetIdentifier renderTarget, Color backgroundColor, float depth = 1f) {
			commandBuffer.SetRenderTarget(renderTarget);
			ClearRenderTarget(commandBuffer, CommandBufferClearMode.DepthAndColor, backgroundColor, depth);
		}

		public static void ClearRenderTarget(this CommandBuffer commandBuffer, RenderTargetIdentifier renderTarget, CommandBufferClearMode clearMode, Color backgroundColor, float depth = 1f) {
			commandBuffer.SetRenderTarget(renderTarget);
			ClearRenderTarget(commandBuffer, clearMode, backgroundColor, depth);
		}

		/// <summary>
		/// ClearsDepth and ClearsColor split the mode into the two flags. The white colour only
		/// matters when the mode clears colour.
		/// </summary>
		public static void ClearRenderTarget(this CommandBuffer commandBuffer, CommandBufferClearMode clearMode = CommandBufferClearMode.DepthAndColor, float depth = 1f) {
			commandBuffer.ClearRenderTarget(clearMode.ClearsDepth(), clearMode.ClearsColor(), UnityEngine.Color.white, depth);
		}

		/// <summary>
		/// This overload always clears both depth and colour; pass a CommandBufferClearMode to keep
		/// one of them.
		/// </summary>
		public static void ClearRenderTarget(this CommandBuffer commandBuffer, Color backgroundColor, float depth = 1f) {
			commandBuffer.ClearRenderTarget(true, true, backgroundColor, depth);
		}

		public static void ClearRenderTarget(this CommandBuffer commandBuffer, CommandBufferClearMode clearMode, Color backgroundColor, float depth = 1f) {
			commandBuffer.ClearRenderTarget(clearMode.ClearsDepth(), clearMode.ClearsColor(), backgroundColor, depth);
		}


		/// <summary>
		/// This overload uses the shared BlitCopyMaterial and the identity matrix, so the quad sits
		/// at its own mesh coordinates. A shaderpass of -1 lets DrawMesh render every pass of the
		/// material.
		/// </summary>
		public static void DrawQuad(this CommandBuffer commandBuffer, int shaderpass = -1, MaterialPropertyBlock propertyBlock = null, QuadMode quadMode = QuadMode.Default) {
			commandBuffer.DrawQuad(Matrix4x4.identity, BlitCopyMaterial, shaderpass, propertyBlock, quadMode);
		}


		public static void DrawQuad(this CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderpass = -1, MaterialPropertyBlock propertyBlock = null, QuadMode quadMode = QuadMode.Default) {
			// This always draws submesh 0 of the quad chosen by GetQuad.
			commandBuffer.DrawMesh(GetQuad(quadMode), matrix, BlitCopyMaterial, 0, shaderpass, propertyBlock);
		}

		public static void DrawQuad(this CommandBuffer commandBuffer, Material material, int shaderpass = -1, MaterialPropertyBlock propertyBlock = null, QuadMode quadMode = QuadMode.Default) {
			commandBuffer.DrawQuad(Matrix4x4.identity, material, shaderpass, propertyBlock, quadMode);
		}


		public static void DrawQuad(this CommandBuffer commandBuffer, Matrix4x4 matrix, Material material, int shaderpass = -1, MaterialPropertyBlock propertyBlock = null, QuadMode quadMode = QuadMode.Default) {
			commandBuffer.DrawMesh(GetQuad(quadMode), matrix, material, 0, shaderpass, propertyBlock);
		}


		/// <summary>
		/// Each IMaterial overload delegates to the material's own CommandBufferBlit or draw
		/// method, so the material type decides how the command is recorded. GlobalMaterial throws
		/// NotSupportedException from all of them.
		/// </summary>
		public static void Blit(this CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination, IMaterial material) {
			material.CommandBufferBlit(commandBuffer, source, destination);
		}

		public static void Blit(this CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination, IMaterial material, int pass) {
			material.CommandBufferBlit(commandBuffer, source, destination, pass);
		}


		public static void Blit(this CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, IMaterial material) {
			material.CommandBufferBlit(commandBuffer, source, destination);
		}

		public static void Blit(this CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, IMaterial material, int pass) {
			material.CommandBufferBlit(commandBuffer, source, destination, pass);
		}


		public static void DrawMesh(this CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 matrix, IMaterial material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) {
			material.CommandBufferDrawMesh(commandBuffer, mesh, matrix, submeshIndex, shaderPass, properties);
		}

		public static void DrawMeshInstanced(this CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, IMaterial material, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null) {
			material.CommandBufferDrawMeshInstanced(commandBuffer, mesh, submeshIndex, shaderPass, matrices, count, properties);
		}

		public static void DrawMeshInstanced(this CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, IMaterial material, int shaderPass, Matrix4x4[] matrices, MaterialPropertyBlock properties = null) {
			material.CommandBufferDrawMeshInstanced(commandBuffer, mesh, submeshIndex, shaderPass, matrices, properties);
		}

		public static void DrawMeshInstancedIndirect(this CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, IMaterial material, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null) {
			material.CommandBufferDrawMeshInstancedIndirect(commandBuffer, mesh, submeshIndex, shaderPass, bufferWithArgs, argsOffset, properties);
		}


		public static void DrawProcedural(this CommandBuffer commandBuffer, Matrix4x4 matrix, IMaterial material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null) {
			material.CommandBufferDrawProcedural(commandBuffer, matrix, shaderPass, topology, vertexCount, instanceCount, properties);
		}

		public static void DrawProceduralIndirect(this CommandBuffer commandBuffer, Matrix4x4 matrix, IMaterial material, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null) {
			material.CommandBufferDrawProceduralIndirect(commandBuffer, matrix, shaderPass, topology, bufferWithArgs, argsOffset, properties);
		}


		/// <summary>
		/// Submesh 0 and pass -1 are the defaults, and they are passed on to the material
		/// unchanged.
		/// </summary>
		public static void DrawRenderer(this CommandBuffer commandBuffer, Renderer renderer, IMaterial material, int submeshIndex = 0, int shaderPass = -1) {
			material.CommandBufferDrawRenderer(commandBuffer, renderer, submeshIndex, shaderPass);
		}
		#endregion
	}
}
