/*
 * A camera-attached command buffer component: a subclass fills the buffer in SetupCommandBuffer,
 * and the base class builds it lazily and attaches it to the chosen camera at the chosen
 * CameraEvent while Active. Enabling, disabling or any call to SetCommandBufferDirty removes and
 * drops the buffer and, if still Active, builds and attaches a fresh one. Inspector edits to the
 * camera or event move the attachment. Full-screen quad meshes are created on demand and shared by
 * every instance through static fields.
 */
using UnityEngine;
using UnityEngine.Rendering;
using ZaldeLix.Utility;

namespace ZaldeLix.Rendering
{
    [ExecuteInEditMode]
    public abstract class CommandBufferBase : MonoBehaviour, System.IDisposable
    {
        [Tooltip("If true, the image effect will be visible when not playing. If false, it will not")]
        public bool executeInEditMode;
        [Tooltip("The camera event at which the command buffer should run")]
        public CameraEvent cameraEvent = CameraEvent.BeforeImageEffects;
        [Header("Camera")]
        [Tooltip("The camera the command buffer should be added to")]
        public Camera camera;
        private CommandBuffer commandBuffer;
        private Camera previousCamera;
        private CameraEvent previousCameraEvent;
        private static Mesh QUAD;
        private static Mesh FLIPPED_QUAD;
        protected abstract void SetupCommandBuffer(CommandBuffer commandBuffer);
        /// <summary>
        /// Defaults to the component's enabled flag; subclasses can override it to add conditions
        /// that gate attachment.
        /// </summary>
        protected virtual bool Active => enabled;
        /// <summary>
        /// The quads are static, so every instance shares the same two meshes. The null test also
        /// recreates a mesh that Unity has destroyed, since destroyed objects compare equal to
        /// null.
        /// </summary>
        protected Mesh GetQuad(QuadMode mode)
        {
            if (mode == QuadMode.HorizontalFlip)
            {
                if (FLIPPED_QUAD == null)
                {
                    FLIPPED_QUAD = CreateQuad(QuadMode.HorizontalFlip);
                }
                return FLIPPED_QUAD;
            }
            else
            {
                if (QUAD == null)
                {
                    QUAD = CreateQuad(QuadMode.Default);
                }
                return QUAD;
            }
        }
        /// <summary>
        /// Building happens on first access and again after Dispose clears the field, so each
        /// rebuild reruns SetupCommandBuffer.
        /// </summary>
        private CommandBuffer CommandBuffer
        {
            get
            {
                if (commandBuffer == null)
                {
                    commandBuffer = new CommandBuffer();
                    SetupCommandBuffer(commandBuffer);
                    EnsureCommandBufferName(commandBuffer);
                }
                return commandBuffer;
            }
        }
        private void EnsureCommandBufferName(CommandBuffer commandBuffer)
        {
            // Names the buffer after the concrete subclass when SetupCommandBuffer left it unnamed
            // or with that default-style name.
            if (string.IsNullOrEmpty(commandBuffer.name) || string.Equals(commandBuffer.name, "Unnamed command buffer", System.StringComparison.OrdinalIgnoreCase))
            {
                commandBuffer.name = GetType().Name;
            }
        }
        protected virtual void Reset()
        {
            camera = GetComponent<Camera>();
            cameraEvent = CameraEvent.BeforeImageEffects;
        }
        protected virtual void OnEnable()
        {
            SetCommandBufferDirty();
        }
        protected virtual void OnDisable()
        {
            SetCommandBufferDirty();
        }
        /// <summary>
        /// Moves the attachment from the previously recorded camera and event to the current ones.
        /// The previous values are updated even when inactive, so the next edit compares against
        /// the latest inspector state.
        /// </summary>
        protected virtual void OnValidate()
        {
            if (Active)
            {
                if (camera != previousCamera || cameraEvent != previousCameraEvent)
                {
                    RemoveCommandBuffer(previousCamera, previousCameraEvent);
                    AddCommandBuffer();
                }
            }
            previousCamera = camera;
            previousCameraEvent = cameraEvent;
        }
        /// <summary>
        /// Called from both OnEnable and OnDisable. With the default Active, disabling only
        /// detaches, because enabled is already false by then.
        /// </summary>
        protected void SetCommandBufferDirty()
        {
            Dispose();
            if (Active)
            {
                AddCommandBuffer();
            }
        }
        private void AddCommandBuffer()
        {
            AddCommandBuffer(camera, cameraEvent);
        }
        private void AddCommandBuffer(Camera camera, CameraEvent cameraEvent)
        {
            if (camera != null && CommandBuffer != null)
            {
                // Dispose detaches from the configured camera and event and drops the buffer, so
                // the buffer attached on the next line is rebuilt through SetupCommandBuffer.
                Dispose();
                camera.AddCommandBuffer(cameraEvent, CommandBuffer);
            }
        }
        private void RemoveCommandBuffer(Camera camera, CameraEvent cameraEvent)
        {
            // Checks the backing field rather than the property, so a removal never builds a
            // buffer just to remove it.
            if (camera != null && commandBuffer != null)
            {
                camera.RemoveCommandBuffer(cameraEvent, CommandBuffer);
            }
        }
        public virtual void Dispose()
        {
            RemoveCommandBuffer(camera, cameraEvent);
            commandBuffer = null;
        }
        /// <summary>
        /// With the identity matrix used by DrawQuad, the quad spans -1 to 1 on x and y, drawn as
        /// two triangles (0, 1, 2) and (1, 3, 2).
        /// </summary>
        public static Mesh CreateQuad(QuadMode mode)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = new Vector3[]
            {
                new Vector3(-1, -1, 0),
                new Vector3(1, -1, 0),
                new Vector3(-1, 1, 0),
                new Vector3(1, 1, 0),
            };
            mesh.uv = GetQuadUvs(mode);
            mesh.triangles = new int[] { 0, 1, 2, 1, 3, 2 };
            mesh.RecalculateNormals();
            return mesh;
        }
        public static Vector2[] GetQuadUvs(QuadMode mode)
        {
            Vector2[] uvs = null;
            SetQuadUvs(ref uvs, mode);
            return uvs;
        }
        public static void SetQuadUvs(ref Vector2[] uvs, QuadMode mode)
        {
            SetQuadUvs(ref uvs, mode, Vector2Utility.zero);
        }
        public static void SetQuadUvs(ref Vector2[] uvs, QuadMode mode, Vector2 offset)
        {
            // Reuses the caller's array when possible and forces it to exactly four entries.
            if (uvs == null)
            {
                uvs = new Vector2[4];
            }
            else if (uvs.Length != 4)
            {
                System.Array.Resize(ref uvs, 4);
            }
            // With mode cast to 0, the bottom vertices get v = 0 and the top vertices v = 1; with
            // 1, v is swapped top to bottom. The offset shifts all four UVs.
            int start = (int)mode;
            int end = 1 - start;
            uvs[0] = new Vector2(0, start) + offset;
            uvs[1] = new Vector2(1, start) + offset;
            uvs[2] = new Vector2(0, end) + offset;
            uvs[3] = new Vector2(1, end) + offset;
        }
        protected void DrawMesh(CommandBuffer commandBuffer, Mesh mesh, Material material, int shaderPasss = -1)
        {
            DrawMesh(commandBuffer, mesh, Matrix4x4.identity, material, shaderPasss);
        }
        protected void DrawMesh(CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 transformation, Material material, int shaderPasss = -1)
        {
            // Always draws submesh 0; a shader pass of -1 is passed through unchanged.
            commandBuffer.DrawMesh(mesh, transformation, material, 0, shaderPasss);
        }
        protected void DrawQuad(CommandBuffer commandBuffer, Material material, QuadMode mode = QuadMode.Default, int shaderPasss = -1)
        {
            commandBuffer.DrawMesh(GetQuad(mode), Matrix4x4.identity, material, 0, shaderPasss);
        }
    }
    public static class CommandBufferClearModeExtensions
    {
        /// <summary>
        /// Tests a single flag bit, so a mode with both the Depth and Color bits set returns true
        /// from both methods.
        /// </summary>
        public static bool ClearsDepth(this CommandBufferClearMode mode)
        {
            return (mode & CommandBufferClearMode.Depth) != 0;
        }
        public static bool ClearsColor(this CommandBufferClearMode mode)
        {
            return (mode & CommandBufferClearMode.Color) != 0;
        }
    }
}
