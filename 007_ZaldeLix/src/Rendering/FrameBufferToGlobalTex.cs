/*
 * Records a command buffer, named by effectName, that exposes the currently active render target
 * to shaders as the global texture named by globalTextureName.
 */
using UnityEngine.Rendering;
using UnityEngine;

namespace ZaldeLix.Rendering {
    public class FrameBufferToGlobalTex : CommandBufferBase {
		#region Exposed Members
		[Tooltip("Name of the command buffer being added to the camera")]
		public string effectName = "Shader Image Effect";

		public string globalTextureName = "_GLOBALTEXTURENAME";
		#endregion

		#region Properties
		protected override bool Active { get { 
				return base.Active; 
			} }
		#endregion

		#region MonoBehaviour Methods
		protected override void OnEnable() {
			base.OnEnable();
		}

		protected override void OnValidate() {
			base.OnValidate();
			// This marks the buffer for rebuilding, so inspector edits to either name take effect.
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

		protected virtual void SetCommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier target) {
			commandBuffer.Blit(source, target);
		}

		protected virtual void SetCommandBufferRenderToTarget(CommandBuffer commandBuffer, RenderTargetIdentifier target) {
			// The call binds CurrentActive rather than the target argument, so it publishes
			// whichever target is active when the buffer runs.
			commandBuffer.SetGlobalTexture(globalTextureName, BuiltinRenderTextureType.CurrentActive);
		}

		protected virtual void SetupMaterial(Material material) {

		}

		public override void Dispose() { }
	}
}
