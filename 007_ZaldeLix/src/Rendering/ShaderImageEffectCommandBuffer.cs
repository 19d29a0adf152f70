/*
 * Records a command buffer that runs a chosen shader or material over the active screen target.
 * Optionally, the screen is first copied into a temporary texture, and that copy can be bounced
 * once more through ImageEffectTexture to undo platform flipping. The final step is either a plain
 * Blit or, when depth and stencil are requested, a quad drawn with the active depth buffer bound.
 * The buffer only counts as Active while IsSupported holds.
 */
using UnityEngine.Rendering;
using UnityEngine;
using ZaldeLix.Utility;

namespace ZaldeLix.Rendering {
	public class ShaderImageEffectCommandBuffer : CommandBufferBase {

		#region Constants
		private const string IMAGE_EFFECT_TEXTURE_NAME = "Image Effects/ImageEffectTexture";
		#endregion

		#region Utilities
		private static Material IMAGE_EFFECT_TEXTURE;
		/// <summary>
		/// The material is created once from the shader found by name, and Unity's null check
		/// rebuilds it after the material is destroyed.
		/// </summary>
		protected static Material ImageEffectTexture { get {
				if (IMAGE_EFFECT_TEXTURE == null) {
					IMAGE_EFFECT_TEXTURE = new Material(Shader.Find(IMAGE_EFFECT_TEXTURE_NAME));
				}
				return IMAGE_EFFECT_TEXTURE;
			} }
        #endregion

        #region Properties
        public virtual string ShaderName { get {
                return material.HasValue && material.Material.shader != null ? material.Material.shader.name : "NULL";
            } }

        /// <summary>
        /// Pass -1 makes Blit and the quad draw use every pass of the material. A subclass
        /// overrides this to pick a single pass.
        /// </summary>
        protected virtual int BlitShaderPass { get {
                return -1;
            } }
		#endregion

		#region Exposed Members
		[Tooltip("Shader or material to apply to the screen buffer")]
		public ShaderOrMaterial material;


		[Tooltip("If true, the screen buffer will be copied to _MainTexture before running shader. If false it will not")]
		[Header("Source")]
		public bool copyScreenBufferToMainTexture;
        [Optional("copyScreenBufferToMainTexture")]
        [Tooltip("If true an additional blit will be done to avoid the texture flipping on some platforms. If false, no additional blit is done")]
		public bool fixFlipping;


		[Tooltip("If true, sets the screen depth and stencil buffer before blitting. If false, does not. *BE AWARE* This requires the shader to do *no* transformation as the quad is already in screen space")]
		[Header("Depth & Stencil")]
		public bool useDepthAndStencilBuffer;
        [Optional("useDepthAndStencilBuffer")]
        [Tooltip("The type of quad to draw if copying depth buffer. Used for flipping if needed")]
        public QuadMode quadMode;


		[Tooltip("Name of the command buffer being added to the camera")]
		[Header("Effect")]
		public string effectName = "Shader Image Effect";
		#endregion

		#region Properties
		public virtual bool IsSupported { get {
				// This is false when the field, its value, its material or its shader is missing,
				// or when the shader cannot run on the current hardware.
				return material == null || !material.HasValue || material.Material == null || material.Material.shader == null || !material.Shader.isSupported ? false : true;
			} }
		#endregion

		#region MonoBehaviour Methods
		protected override bool Active { get {
				return base.Active && IsSupported;
			} }

		protected override void OnEnable() {
			base.OnEnable();
			bool supported = IsSupported;
		}

		protected override void OnValidate() {
			base.OnValidate();
			SetCommandBufferDirty();
		}
		#endregion

		protected override void SetupCommandBuffer(CommandBuffer commandBuffer) {
			SetCommandBufferName(commandBuffer);
			SetCommandBufferRenderToTarget(commandBuffer, BuiltinRenderTextureType.CurrentActive);
		}

		protected virtual void SetCommandBufferName(CommandBuffer commandBuffer) {
			commandBuffer.name = effectName;
		}

		protected virtual void SetCommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier target, Material material) {
			// The target is bound as colour and the active target's depth as depth-stencil, so the
			// quad draw can test against them.
			if (useDepthAndStencilBuffer) {
				commandBuffer.SetRenderTarget(target, BuiltinRenderTextureType.CurrentActive);
				// Clears only colour to transparent black, leaving depth and stencil intact for
				// the draw. Without a copy the target is the source itself, so it is kept and the
				// quad draws over the screen image.
				if (!source.Equals(target)) {
					commandBuffer.ClearRenderTarget(false, true, new Color(0f, 0f, 0f, 0f));
				}
				DrawQuad(commandBuffer, material, quadMode, BlitShaderPass);
			} else {
				commandBuffer.Blit(source, target, material, BlitShaderPass);

			}
		}

		protected virtual void SetCommandBufferRenderToTarget(CommandBuffer commandBuffer, RenderTargetIdentifier target) {
			// Without a material nothing is recorded here, and the buffer holds only its name.
			if (!material.HasValue) {
				return;
			}
			Material mat = material.Material;
			SetupMaterial(mat);
			int tempTexture = Shader.PropertyToID("_ImageEffectTexture");
			RenderTargetIdentifier source = BuiltinRenderTextureType.CurrentActive;
			if (copyScreenBufferToMainTexture) {
				// A width and height of -1 on GetTemporaryRT mean the camera's pixel size, so the
				// copy matches the screen.
				commandBuffer.GetTemporaryRT(tempTexture, -1, -1);
				source = tempTexture;
				// The copy gives the material a separate texture to sample. Without it, source and
				// target are both the CurrentActive identifier.
				commandBuffer.Blit(BuiltinRenderTextureType.CurrentActive, source);
				if (fixFlipping) {
					// Blits the copy back into itself via a second temporary texture, through the
					// image effect material, to undo platform texture flipping.
					int flipTexture = Shader.PropertyToID("_ImageEffectFlipTexture");
					commandBuffer.GetTemporaryRT(flipTexture, -1, -1);
					commandBuffer.Blit(source, flipTexture);
					commandBuffer.Blit(flipTexture, source, ImageEffectTexture);
					commandBuffer.ReleaseTemporaryRT(flipTexture);
				}
			}
			SetCommandBufferBlit(commandBuffer, source, target, mat);
			// The temporary texture is released only after the final blit is recorded, because the
			// buffer runs in order and the texture must exist until that blit executes. The flip
			// texture is released earlier for the same reason, right after its copy-back.
			if (copyScreenBufferToMainTexture) {
				commandBuffer.ReleaseTemporaryRT(tempTexture);
			}
		}

		protected virtual void SetupMaterial(Material material) {

		}

		public override void Dispose() {
			base.Dispose();
			// The ShaderOrMaterial is also disposed, after the base class has done its own
			// cleanup.
			if (material != null) {
				material.Dispose();
			}
		} 
	}
}
