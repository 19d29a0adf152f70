using ZaldeLix.Rendering;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
    /// <summary>
    /// The controller for a <see cref="UnityEngine.MeshRenderer"/> object
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public class ControlledMeshRenderer : ControlledRenderer
    {
        /// <summary>
        /// The Mesh Renderer represented by this <see cref="ZaldeLix.Identifiable.ControlledMeshRenderer"/>
        /// </summary>
        [Tooltip("The Mesh Renderer represented by this Controlled Mesh Renderer.")]
        public MeshRenderer meshRenderer;

        /// <summary>
        /// The controlled material collection
        /// </summary>
        private RendererMaterialCollection materialCollection;

        /// <summary>
        /// If true, the renderer will render the <see cref="UnityEngine.MeshRenderer"/>, if false it will not
        /// </summary>
        [InvokableVariable(VariableAccess.ReadWrite, "Enabled", "If true, this renderer will be rendered, if false it will not")]
        public override bool Enabled
        {
            // Throws if no mesh renderer is assigned.
            get { return meshRenderer.enabled; }
            set { meshRenderer.enabled = value; }
        }

        /// <summary>
        /// The controlled material, at the first element of the collection, at index 0
        /// </summary>
        public override IMaterial Material { get { return Materials[0]; } }

        /// <summary>
        /// The collection of controlled materials
        /// </summary>
        public override IMaterialCollection Materials { get { return MaterialsInternal; } }

        /// <summary>
        /// The controlled material collection associated with the <see cref="ZaldeLix.Identifiable.ControlledMeshRenderer"/>
        /// </summary>
        protected RendererMaterialCollection MaterialsInternal
        {
            get
            {
                // Built lazily once; Reset or linking a different renderer drops it so it is
                // rebuilt for the newly linked renderer.
                if (materialCollection == null && meshRenderer != null)
                {
                    materialCollection = new RendererMaterialCollection(meshRenderer);
                }
                return materialCollection;
            }
        }

        /// <summary>
        /// Gets and sets the <see cref="UnityEngine.MeshRenderer"/> represented by this <see cref="ZaldeLix.Identifiable.ControlledMeshRenderer"/>
        /// </summary>
        /// <remarks>
        /// Calling set on this object results in the same behavior as calling SetControlledObject with meshRenderer
        /// </remarks>
        public override object ControlledObject { get { return meshRenderer; } set { SetControlledObject(value); } }
        #region Unity Messages
        private void Reset()
        {
            meshRenderer = GetComponent<MeshRenderer>();
            materialCollection = null;
        }
        #endregion
        #region ErrorCheck

        public override StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = ErrorCheckUtility.AddToBuilderNotNull(builder, meshRenderer);
            return builder;
        }
        #endregion
        #region Controlled Object

        /// <summary>
        /// Sets the <see cref="UnityEngine.MeshRenderer"/> represented by this <see cref="ZaldeLix.Identifiable.ControlledMeshRenderer"/>
        /// </summary>
        /// <param name="controlledObject">The object to set from, can be null</param>
        /// <returns>False is the object is not null and not a <see cref="UnityEngine.MeshRenderer"/>, otherwise true</returns>
        public override bool SetControlledObject(object controlledObject)
        {
            if (controlledObject == null)
            {
                meshRenderer = null;
                return true;
            }
            MeshRenderer candidate = controlledObject as MeshRenderer;
            if (candidate != null)
            {
                if (candidate != meshRenderer)
                {
                    materialCollection = null;
                }
                meshRenderer = candidate;
                return true;
            }
            return false;
        }
        #endregion
        #region IState

        /// <summary>
        /// Gets the name of the controlled material at the given index
        /// </summary>
        /// <param name="index">The index of the controled material to get</param>
        /// <returns>Null if the index is invalid, otherwise the name of the controlled material</returns>
        private string GetMaterialName(int index)
        {
            // Bounds and null checks make this return null rather than throw for any bad index or
            // missing material.
            if (meshRenderer != null && index >= 0 && index < meshRenderer.sharedMaterials.Length)
            {
                Material material = meshRenderer.sharedMaterials[index];
                if (material != null)
                {
                    return material.name;
                }
            }
            return null;
        }

        /// <summary>
        /// Flag order is materials flag then enabled, which differs from the projector layout;
        /// SetState must read in the same order.
        /// </summary>
        public override void GetState(IWriter writer)
        {
            BooleanWriter booleanWriter = new BooleanWriter(writer);
            bool usesNonDefaultRenderQueueAndMaterials = materialCollection != null && materialCollection.Initialized;
            booleanWriter.Write(usesNonDefaultRenderQueueAndMaterials);
            booleanWriter.Write(Enabled);
            booleanWriter.Close();
            // Material payload follows the closed flag block only when the collection was
            // initialized.
            if (usesNonDefaultRenderQueueAndMaterials)
            {
                materialCollection.GetState(writer);
            }
        }

        public override void SetState(State.IReader reader)
        {
            BooleanReader booleanReader = new BooleanReader(reader);
            bool usesNonDefaultRenderQueueAndMaterials = booleanReader.Read();
            bool enabled = booleanReader.Read();
            // When no material data was stored, materials are put back to their defaults rather
            // than left as they are.
            if (usesNonDefaultRenderQueueAndMaterials)
            {
                MaterialsInternal.SetState(reader);
            }
            else
            {
                // This creates the collection if needed, so SetState needs an assigned
                // meshRenderer; with none, MaterialsInternal returns null and this throws.
                MaterialsInternal.SetDefaultState();
            }
            // Enabled is applied last, after the materials are restored.
            Enabled = enabled;
        }
        #endregion
    }
}
