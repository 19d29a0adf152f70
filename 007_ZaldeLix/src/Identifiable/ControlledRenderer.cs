using ZaldeLix.Rendering;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaldeLix.Identifiable
{
    /// <summary>
    /// The base class for renderer controllers in ZaldeLix
    /// </summary>
    public abstract class ControlledRenderer : EnableableStateBehaviour, IControlledRenderer
    {

        /// <summary>
        /// Forwarder components are added to the GameObject only when the first listener
        /// subscribes, and destroyed when the last one leaves.
        /// </summary>
        protected OnBecameInvisibleEventForwarder onBecameInvisibleEventForwarder;
        /// <summary>
        /// Invoked when this renderer became invisible to any camera
        /// </summary>
        public event Action<GameObject> OnBecameInvisible
        {
            add
            {
                // Subscribing goes through the property, which adds the forwarder component if it
                // is missing.
                OnBecameInvisibleEventForwarder.BecameInvisible += value;
            }
            remove
            {
                // Checks the field, not the property, so removing with no forwarder never adds one
                // just to remove from it.
                if (onBecameInvisibleEventForwarder != null)
                {
                    OnBecameInvisibleEventForwarder.BecameInvisible -= value;
                    // Destroy is deferred to the end of the frame, so the field is cleared at once
                    // and the next subscribe creates a fresh forwarder.
                    if (OnBecameInvisibleEventForwarder.SubscriberCount < 1)
                    {
                        Destroy(OnBecameInvisibleEventForwarder);
                        onBecameInvisibleEventForwarder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy create and destroy on last unsubscribe as the invisibility event.
        /// </summary>
        protected OnBecameVisibleEventForwarder onBecameVisibleEventForwarder;
        /// <summary>
        /// Invoked when this renderer became visible to at least one camera
        /// </summary>
        public event Action<GameObject> OnBecameVisible
        {
            add
            {
                OnBecameVisibleEventForwarder.BecameVisible += value;
            }
            remove
            {
                if (onBecameVisibleEventForwarder != null)
                {
                    OnBecameVisibleEventForwarder.BecameVisible -= value;
                    if (OnBecameVisibleEventForwarder.SubscriberCount < 1)
                    {
                        Destroy(OnBecameVisibleEventForwarder);
                        onBecameVisibleEventForwarder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy create and destroy on last unsubscribe as the invisibility event.
        /// </summary>
        protected OnWillRenderObjectEventForwarder onWillRenderObjectEventForwarder;
        /// <summary>
        /// Called just before this renderer is rendered
        /// </summary>
        public event Action<GameObject> OnWillRenderObject
        {
            add
            {
                OnWillRenderObjectEventForwarder.WillRenderObject += value;
            }
            remove
            {
                if (onWillRenderObjectEventForwarder != null)
                {
                    OnWillRenderObjectEventForwarder.WillRenderObject -= value;
                    if (OnWillRenderObjectEventForwarder.SubscriberCount < 1)
                    {
                        Destroy(OnWillRenderObjectEventForwarder);
                        onWillRenderObjectEventForwarder = null;
                    }
                }
            }
        }

        /// <summary>
        /// Unity's overloaded null check also treats a destroyed forwarder as missing, so a new one
        /// is added in its place.
        /// </summary>
        protected virtual OnBecameInvisibleEventForwarder OnBecameInvisibleEventForwarder
        {
            get
            {
                if (onBecameInvisibleEventForwarder == null)
                {
                    onBecameInvisibleEventForwarder = gameObject.AddComponent<OnBecameInvisibleEventForwarder>();
                }
                return onBecameInvisibleEventForwarder;
            }
        }

        /// <summary>
        /// Adds the forwarder on first access; a destroyed one is replaced.
        /// </summary>
        protected virtual OnBecameVisibleEventForwarder OnBecameVisibleEventForwarder
        {
            get
            {
                if (onBecameVisibleEventForwarder == null)
                {
                    onBecameVisibleEventForwarder = gameObject.AddComponent<OnBecameVisibleEventForwarder>();
                }
                return onBecameVisibleEventForwarder;
            }
        }

        /// <summary>
        /// Adds the forwarder on first access; a destroyed one is replaced.
        /// </summary>
        protected virtual OnWillRenderObjectEventForwarder OnWillRenderObjectEventForwarder
        {
            get
            {
                if (onWillRenderObjectEventForwarder == null)
                {
                    onWillRenderObjectEventForwarder = gameObject.AddComponent<OnWillRenderObjectEventForwarder>();
                }
                return onWillRenderObjectEventForwarder;
            }
        }

        /// <summary>
        /// The controlled material represented by this controlled renderer
        /// </summary>
        public abstract IMaterial Material { get; }

        /// <summary>
        /// The collection of controlled materials represented by this renderer
        /// </summary>
        public abstract IMaterialCollection Materials { get; }

        /// <summary>
        /// The renderer represented by this <see cref="ZaldeLix.Identifiable.ControlledRenderer"/>
        /// </summary>
        public abstract object ControlledObject { get; set; }

        /// <summary>
        /// Sets the renderer represented by this <see cref="ZaldeLix.Identifiable.ControlledRenderer"/>. Does nothing if the object is not of the controlled renderer type
        /// </summary>
        /// <param name="controlledObject">The object to set from, can be null</param>
        /// <returns>False is the object is not null and not of the controlled renderer type, otherwise true</returns>
        public abstract bool SetControlledObject(object controlledObject);
    }

    /// <summary>
    /// Controlled object intended to interact with a material for a <see cref="ZaldeLix.Identifiable.ControlledRenderer"/>
    /// </summary>
    [Serializable]
    public class ControlledRendererMaterial : IMaterial, IState, IErrorCheck
    {
        /// <summary>
        /// The controlled renderer containing this controlled material
        /// </summary>
        public ControlledRenderer controlledRenderer;

        /// <summary>
        /// The index of the material within the controlled renderer this material is for
        /// </summary>
        public int index;

        /// <summary>
        /// The controlled material represented by this controlled renderer material
        /// </summary>
        private IMaterial Material { get { return controlledRenderer.Materials[index]; } }

        /// <summary>
        /// The name of the controlled material at the specified index. If the controlled renderer is null, or the index is out of range, null is returned
        /// </summary>
        public string MaterialName 
        { 
            get 
            {
                // Guards null renderer and index range, so the name is null instead of throwing;
                // ErrorCheck uses the same test.
                if (!ErrorCheckUtility.IsNull(controlledRenderer) && ErrorCheckUtility.InIndexRange(index, controlledRenderer.Materials.Count))
                {
                    return controlledRenderer.Materials.GetName(index);
                }
                return null;
            } 
        }

        /// <summary>
        /// Gets and sets the controlled material's color
        /// </summary>
        public Color Color { get { return Material.Color; } set { Material.Color = value; } }

        /// <summary>
        /// Gets and sets the main texture associated with the controlled material
        /// </summary>
        public Texture MainTexture { get { return Material.MainTexture; } set { Material.MainTexture = value; } }

        /// <summary>
        /// Gets and sets the main texture offset associated with the controlled material
        /// </summary>
        public Vector2 MainTextureOffset { get { return Material.MainTextureOffset; } set { Material.MainTextureOffset = value; } }

        /// <summary>
        /// Gets and sets the main texture scale associated with the controlled material
        /// </summary>
        public Vector2 MainTextureScale { get { return Material.MainTextureScale; } set { Material.MainTextureScale = value; } }

        /// <summary>
        /// The number of passes this controlled material has
        /// </summary>
        public int PassCount { get { return Material.PassCount; } }

        /// <summary>
        /// The render queue this controlled material will render in
        /// </summary>
        public int RenderQueue { get { return Material.RenderQueue; } }
        #region Error Check

        /// <summary>
        /// Reports a missing renderer, and separately an invalid material when the renderer is
        /// missing or the index is out of range, so a null renderer gives both messages.
        /// </summary>
        public StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = ErrorCheckUtility.AddToBuilder(builder, controlledRenderer);
            if (ErrorCheckUtility.IsNull(controlledRenderer) || !ErrorCheckUtility.InIndexRange(index, controlledRenderer.Materials.Count))
            {
                builder = ErrorCheckUtility.AddToBuilderFormat(builder, "Invalid material is selected");
            }
            return builder;
        }
        #endregion
        #region Material

        /// <summary>
        /// Gets the value of a named color within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Color to get</param>
        /// <returns>The color associated with the name</returns>
        public Color GetColor(int nameID)
        {
            return Material.GetColor(nameID);
        }

        /// <summary>
        /// Gets the value of a named float within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the float to get</param>
        /// <returns>The float associated with the name</returns>
        public float GetFloat(int nameID)
        {
            return Material.GetFloat(nameID);
        }

        /// <summary>
        /// Gets the value of a named int within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the int to get</param>
        /// <returns>The int associated with the name</returns>
        public int GetInt(int nameID)
        {
            return Material.GetInt(nameID);
        }

        /// <summary>
        /// Gets the value of a named Matrix4x4 within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Matrix4x4 to get</param>
        /// <returns>The Matrix4x4 associated with the name</returns>
        public Matrix4x4 GetMatrix(int nameID)
        {
            return Material.GetMatrix(nameID);
        }

        /// <summary>
        /// Gets the value of a named <see cref="UnityEngine.Texture"/> within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the <see cref="UnityEngine.Texture"/> to get</param>
        /// <returns>The <see cref="UnityEngine.Texture"/> associated with the name</returns>
        public Texture GetTexture(int nameID)
        {
            return Material.GetTexture(nameID);
        }

        /// <summary>
        /// Gets the value of a named texture offset within the controlled material
        /// </summary>
        /// <param name="propertyName">The name of the texture offset to get</param>
        /// <returns>The texture offset associated with the name</returns>
        public Vector2 GetTextureOffset(string propertyName)
        {
            return Material.GetTextureOffset(propertyName);
        }

        /// <summary>
        /// Gets the value of a named texture scale within the controlled material
        /// </summary>
        /// <param name="propertyName">The name of the texture scale to get</param>
        /// <returns>The texture scale associated with the name</returns>
        public Vector2 GetTextureScale(string propertyName)
        {
            return Material.GetTextureScale(propertyName);
        }

        /// <summary>
        /// Gets the value of a named Vector4 within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Vector4 to get</param>
        /// <returns>The Vector4 associated with the name</returns>
        public Vector4 GetVector(int nameID)
        {
            return Material.GetVector(nameID);
        }

        /// <summary>
        /// Checks to see if the controlled material has the a property with the given name
        /// </summary>
        /// <param name="nameID">The Name ID of the property to check</param>
        /// <returns>True if the material has the property, false if it does not or name is invalid</returns>
        public bool HasProperty(int nameID)
        {
            return Material.HasProperty(nameID);
        }

        /// <summary>
        /// Sets the value of a named Color within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Color to set</param>
        /// <param name="color">The value to set the texture to</param>
        public void SetColor(int nameID, Color color)
        {
            Material.SetColor(nameID, color);
        }

        /// <summary>
        /// Sets the value of a named Float within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Float to set</param>
        /// <param name="value">The value to set the Float to</param>
        public void SetFloat(int nameID, float value)
        {
            Material.SetFloat(nameID, value);
        }

        /// <summary>
        /// Sets the value of a named Int within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Int to set</param>
        /// <param name="value">The value to set the Int to</param>
        public void SetInt(int nameID, int value)
        {
            Material.SetInt(nameID, value);
        }

        /// <summary>
        /// Sets the value of a named Matrix within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Matrix to set</param>
        /// <param name="matrix">The value to set the Matrix to</param>
        public void SetMatrix(int nameID, Matrix4x4 matrix)
        {
            Material.SetMatrix(nameID, matrix);
        }

        /// <summary>
        /// Sets the value of a named <see cref="UnityEngine.Texture"/> within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the <see cref="UnityEngine.Texture"/> to set</param>
        /// <param name="texture">The value to set the <see cref="UnityEngine.Texture"/> to</param>
        public void SetTexture(int nameID, Texture texture)
        {
            Material.SetTexture(nameID, texture);
        }

        /// <summary>
        /// Sets the value of a named texture offset within the controlled material
        /// </summary>
        /// <param name="propertyName">The name of the texture offset to set</param>
        /// <param name="offset">The value to set the texture offset to</param>
        public void SetTextureOffset(string propertyName, Vector2 offset)
        {
            Material.SetTextureOffset(propertyName, offset);
        }

        /// <summary>
        /// Sets the value of a named texture scale within the controlled material
        /// </summary>
        /// <param name="propertyName">The name of the texture scale to set</param>
        /// <param name="scale">The value to set the texture scale to</param>
        public void SetTextureScale(string propertyName, Vector2 scale)
        {
            Material.SetTextureScale(propertyName, scale);
        }

        /// <summary>
        /// Sets the value of a named Vector4 within the controlled material
        /// </summary>
        /// <param name="nameID">The Name ID of the Vector4 to set</param>
        /// <param name="vector">The value to set the Vector4 to</param>
        public void SetVector(int nameID, Vector4 vector)
        {
            Material.SetVector(nameID, vector);
        }

        /// <summary>
        /// Gets the name of the controlled material
        /// </summary>
        /// <returns>The string representation of the name of the controlled material</returns>
        public override string ToString()
        {
            // Can return null when the selection is invalid.
            return MaterialName;
        }
        #endregion
        #region State

        /// <summary>
        /// Delegates to the selected material; the stream must have been written by GetState for
        /// the same slot.
        /// </summary>
        public void SetState(IReader reader)
        {
            Material.SetState(reader);
        }

        public void GetState(IWriter writer)
        {
            Material.GetState(writer);
        }
        #endregion
        #region Command Buffer

        /// <summary>
        /// Blit and draw calls forward to the resolved material, so an invalid selection fails here
        /// rather than at setup.
        /// </summary>
        public void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination)
        {
            Material.CommandBufferBlit(commandBuffer, source, destination);
        }

        public void CommandBufferBlit(CommandBuffer commandBuffer, Texture source, RenderTargetIdentifier destination, int pass)
        {
            Material.CommandBufferBlit(commandBuffer, source, destination, pass);
        }

        public void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination)
        {
            Material.CommandBufferBlit(commandBuffer, source, destination);
        }

        public void CommandBufferBlit(CommandBuffer commandBuffer, RenderTargetIdentifier source, RenderTargetIdentifier destination, int pass)
        {
            Material.CommandBufferBlit(commandBuffer, source, destination, pass);
        }

        public void CommandBufferDrawMesh(CommandBuffer commandBuffer, Mesh mesh, Matrix4x4 matrix, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null)
        {
            Material.CommandBufferDrawMesh(commandBuffer, mesh, matrix, submeshIndex, shaderPass, properties);
        }

        public void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null)
        {
            Material.CommandBufferDrawMeshInstanced(commandBuffer, mesh, submeshIndex, shaderPass, matrices, count, properties);
        }

        public void CommandBufferDrawMeshInstanced(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, Matrix4x4[] matrices, MaterialPropertyBlock properties = null)
        {
            Material.CommandBufferDrawMeshInstanced(commandBuffer, mesh, submeshIndex, shaderPass, matrices, properties);
        }

        public void CommandBufferDrawMeshInstancedIndirect(CommandBuffer commandBuffer, Mesh mesh, int submeshIndex, int shaderPass, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null)
        {
            Material.CommandBufferDrawMeshInstancedIndirect(commandBuffer, mesh, submeshIndex, shaderPass, bufferWithArgs, argsOffset, properties);
        }

        public void CommandBufferDrawProcedural(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1, MaterialPropertyBlock properties = null)
        {
            Material.CommandBufferDrawProcedural(commandBuffer, matrix, shaderPass, topology, vertexCount, instanceCount, properties);
        }

        public void CommandBufferDrawProceduralIndirect(CommandBuffer commandBuffer, Matrix4x4 matrix, int shaderPass, MeshTopology topology, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null)
        {
            Material.CommandBufferDrawProceduralIndirect(commandBuffer, matrix, shaderPass, topology, bufferWithArgs, argsOffset, properties);
        }

        public void CommandBufferDrawRenderer(CommandBuffer commandBuffer, Renderer renderer, int submeshIndex = 0, int shaderPass = -1)
        {
            Material.CommandBufferDrawRenderer(commandBuffer, renderer, submeshIndex, shaderPass);
        }
        #endregion
    }
}
