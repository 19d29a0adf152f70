/*
 * Reuses the image effect pipeline but writes the material's output into the assigned
 * RenderTexture instead of the active screen target.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaldeLix.Rendering {
	public class ShaderRenderToTextureCommandBuffer : ShaderImageEffectCommandBuffer {
		#region Exposed Members
		[Header("Target")]
		[Tooltip("The render texture to write to")]
		public RenderTexture renderTexture;
		#endregion

		#region MonoBehaviour messages
		protected override void OnValidate() {
			base.OnValidate();
			SetCommandBufferDirty();
		}
		#endregion

		protected override void SetupCommandBuffer(CommandBuffer commandBuffer) {
			SetCommandBufferName(commandBuffer);
			// Without a render texture only the name is set, so the buffer records no rendering
			// work.
			if (renderTexture != null) {
				SetCommandBufferRenderToTarget(commandBuffer, renderTexture);
			}
		}
	}
}
