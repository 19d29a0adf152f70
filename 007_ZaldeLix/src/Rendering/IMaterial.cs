/*
 * Describes a material object with main colour and texture shortcuts, getters and setters keyed by
 * shader property ID, texture offset and scale keyed by property name, and CommandBuffer blit and
 * draw calls that use the material. Because it extends IState, an implementation also writes its
 * state to an IWriter and restores it from an IReader. The interface fixes only the shape of these
 * calls.
 */
using ZaldeLix.State;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaldeLix.Rendering
{
    /// <summary>
    /// A material whose properties can be read, set, saved and drawn with through a command buffer.
    /// </summary>
    public interface IMaterial : IState
    {
        Color Color { get; set; }
        Texture MainTexture { get; set; }
        Vector2 MainTextureOffset { get; set; }
        Vector2 MainTextureScale { get; set; }
        int PassCount { get; }
        int RenderQueue { get; }

        /// <summary>
        /// nameID is an integer property ID of the kind Shader.PropertyToID returns; only the
        /// texture offset and scale methods take the name string.
        /// </summary>
        Color GetColor(int nameID);
        float GetFloat(int nameID);
        int GetInt(int nameID);
        Matrix4x4 GetMatrix(int nameID);
        Texture GetTexture(int nameID);
        Vector2 GetTextureOffset(string propertyName);
        Vector2 GetTextureScale(string propertyName);
        Vector4 GetVector(int nameID);
        /// <summary>
        /// Keyed by the same property ID as the getters and setters.
        /// </summary>
        bool HasProperty(int nameID);

        void SetColor(int nameID, Color color);
        void SetFloat(int nameID, float value);
        void SetInt(int nameID, int value);
        void SetMatrix(int nameID, Matrix4x4 matrix);
        void SetTexture(int nameID, Texture texture);
        void SetTextureOffset(string propertyName, Vector2 offset);
        void SetTextureScale(string propertyName, Vector2 scale);
        void SetVector(int nameID, Vector4 vector);

        /// <summary>
        /// The four blit overloads differ only in source type (Texture or RenderTargetIdentifier)
        /// and an optional pass index.
        /// </summary>
        void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination);
        void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination, int pass);
        void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination);
        void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, int pass);
        /// <summary>
        /// The defaults match Unity's CommandBuffer.DrawMesh, where shaderPass -1 means every pass.
        /// </summary>
        void CommandBufferDrawMesh(CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 matrix, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null);
        /// <summary>
        /// The two instanced overloads differ only in the explicit count argument.
        /// </summary>
        void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null);
        void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, MaterialPropertyBlock properties = null);
        /// <summary>
        /// bufferWithArgs and argsOffset are the GPU argument buffer and the byte offset of Unity's
        /// indirect draw calls.
        /// </summary>
        void CommandBufferDrawMeshInstancedIndirect(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null);
        void CommandBufferDrawProcedural(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null);
        void CommandBufferDrawProceduralIndirect(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null);
        void CommandBufferDrawRenderer(CommandBuffer commandBuffer, Renderer renderer, int submeshIndex = 0, int shaderPass = -1);
    }
}
