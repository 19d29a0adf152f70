using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace ZaldeLix.Identifiable
{
    /// <summary>
    /// Wraps a Projector so other systems can toggle it, change its projection settings and
    /// materials, and save and restore only the settings that differ from the values captured in
    /// Awake.
    /// </summary>
    [RequireComponent(typeof(Projector))]
    public class ControlledProjector : ControlledRenderer
    {
        /// <summary>
        /// The projector represented by this <see cref="ZaldeLix.Identifiable.ControlledProjector"/>
        /// </summary>
        [Tooltip("The projector represented by this Controlled Particle System")]
        public Projector projector;

        /// <summary>
        /// The controlled material
        /// </summary>
        private ProjectorMaterialCollection materialCollection;
        /// <summary>
        /// Always index 0; the projector collection allocates exactly one slot, and this returns
        /// null when no projector is assigned and the collection was never built.
        /// </summary>
        public override Rendering.IMaterial Material { get { return Materials[0]; } }
        public override Rendering.IMaterialCollection Materials { get { return MaterialsInternal; } }
        /// <summary>
        /// Setting a value that is not a Projector clears the field to null, unlike
        /// SetControlledObject, which leaves the field unchanged and returns false.
        /// </summary>
        public override object ControlledObject
        {
            get { return projector; }
            set
            {
                Projector candidate = value as Projector;
                if (candidate != projector)
                {
                    materialCollection = null;
                }
                projector = candidate;
            }
        }

        /// <summary>
        /// If true, the projector rendering is enabled, if false it is not
        /// </summary>
        [InvokableVariable(VariableAccess.ReadWrite, "Enabled", "If true, this projector will be rendered, if false it will not")]
        public override bool Enabled
        {
            // Throws if no projector is assigned; none of the projector properties here check for
            // null.
            get { return projector.enabled; }
            set { projector.enabled = value; }
        }

        /// <summary>
        /// The controlled material collection associated with the <see cref="ZaldeLix.Identifiable.ControlledProjector"/>
        /// </summary>
        protected ProjectorMaterialCollection MaterialsInternal
        {
            get
            {
                // Built lazily and dropped whenever a different projector is assigned, so it is
                // rebuilt for the new projector.
                if (materialCollection == null && projector != null)
                {
                    materialCollection = new ProjectorMaterialCollection(projector);
                }
                return materialCollection;
            }
        }

        #region Original Property Storage
        /// <summary>
        /// The original aspect ratio of the controlled projector.
        /// </summary>
        private float originalAspectRatio;
        /// <summary>
        /// The original far clip plane distance of the controlled projector.
        /// </summary>
        private float originalFarClipPlane;
        /// <summary>
        /// The original field of view of the controlled projector.
        /// </summary>
        private float originalFieldOfView;
        /// <summary>
        /// The original near clip plane distance of the controlled projector.
        /// </summary>
        private float originalNearClipPlane;
        /// <summary>
        /// The original size of the projection in orthographic mode.
        /// </summary>
        private float originalOrthographicSize;
        #endregion
        #region Unity Messages
        /// <summary>
        /// Captures the baseline that GetState compares against; a value equal to its baseline is
        /// not written, so it is restored by SetState only if the projector still holds the
        /// baseline.
        /// </summary>
        private void Awake()
        {
            originalAspectRatio = projector.aspectRatio;
            originalFarClipPlane = projector.farClipPlane;
            originalFieldOfView = projector.fieldOfView;
            originalNearClipPlane = projector.nearClipPlane;
            originalOrthographicSize = projector.orthographicSize;
        }

        /// <summary>
        /// Editor Reset re-links the sibling projector and drops the collection so it is rebuilt
        /// for the new projector.
        /// </summary>
        private void Reset()
        {
            projector = GetComponent<Projector>();
            materialCollection = null;
        }
        #endregion
        #region ErrorCheck
        public override StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = ErrorCheckUtility.AddToBuilderNotNull(builder, projector);
            return builder;
        }
        #endregion
        #region Controlled Object

        /// <summary>
        /// Null is accepted and clears the projector; any other non-Projector type is rejected
        /// without changing the current one.
        /// </summary>
        public override bool SetControlledObject(object controlledObject)
        {
            if (controlledObject == null)
            {
                ControlledObject = null;
                return true;
            }
            Projector candidate = controlledObject as Projector;
            if (candidate != null)
            {
                ControlledObject = candidate;
                return true;
            }
            return false;
        }
        #endregion
        #region Projector Input
        /// <summary>
        /// The aspect ratio of the projector projection.
        /// </summary>
        /// <remarks>
        /// The aspect ratio of the Projector projection is defined as the width divided by the height of the projection rectangle.
        /// By changing the aspect ratio you can control which shapes of objects are affected by the Projector.
        /// This can be used to increase efficiency by excluding objects which lie between the near and far projection planes but are outside the wider portion of the projection which is chopped off by the aspect ration.
        /// Note that this is different from the rendering camera Camera.aspect property, which controls the aspect ratio of the actual render target and not the chopping off of the parts of the projection falling outside of it.
        /// </remarks>
        [InvokableVariable(VariableAccess.ReadWrite, "Aspect Ratio", "The aspect ratio of the projection")]
        public float AspectRatio
        {
            get { return projector.aspectRatio; }
            set { projector.aspectRatio = value; }
        }

        /// <summary>
        /// Projection's far plane z distance.
        /// </summary>
        /// <remarks>
        /// Objects outside the projection clipping planes will not be affected by the Projector.
        /// Projection clipping planes are orthogonal to the direction that the Projector is facing.
        /// The far clipping plane defines the far limit of the projection area (near clipping plane).
        /// The material used with the Projector must include a ProjectorClipPlanes or ProjectorMultply shader in order for the clipping to work.
        /// </remarks>
        [InvokableVariable(VariableAccess.ReadWrite, "Far Clip Plane", "The far clipping plane distance in meters")]
        public float FarClipPlane
        {
            get { return projector.farClipPlane; }
            set { projector.farClipPlane = value; }
        }

        /// <summary>
        /// The field of view of the projector in degrees.
        /// </summary>
        /// <remarks>
        /// You can only use this when the projection mode is set to perspective, otherwise it is ignored.
        /// The vertical field of view is the angle in degrees between the top and bottom edges of the projection.
        /// </remarks>
        [InvokableVariable(VariableAccess.ReadWrite, "Field of View", "The field of view of the projection in degrees")]
        public float FieldOfView
        {
            get { return projector.fieldOfView; }
            set { projector.fieldOfView = value; }
        }

        /// <summary>
        /// Projection's near plane z distance.
        /// </summary>
        /// <remarks>
        /// Objects outside the projection clipping planes will not be affected by the Projector.
        /// Projection clipping planes are orthogonal to the direction that the Projector is facing.
        /// The near clipping plane defines the near limit of the projection area (far clipping plane).
        /// The material used with the Projector must include a ProjectorClipPlanes or ProjectorMultply shader in order for the clipping to work.
        /// </remarks>
        [InvokableVariable(VariableAccess.ReadWrite, "Near Clip Plane", "The near clipping plane distance in meters")]
        public float NearClipPlane
        {
            get { return projector.nearClipPlane; }
            set { projector.nearClipPlane = value; }
        }

        /// <summary>
        /// Is the projection orthographic (true) or perspective (false)?
        /// </summary>
        [InvokableVariable(VariableAccess.ReadWrite, "Is Orthographic", "If true, the projection is orthographic, if false it is perspective")]
        public bool Orthographic
        {
            get { return projector.orthographic; }
            set { projector.orthographic = value; }
        }

        /// <summary>
        /// Projection's half-size when in orthographic mode.
        /// </summary>
        [InvokableVariable(VariableAccess.ReadWrite, "Orthograhpic Size", "Projection's half-size in meters when in orthographic mode")]
        public float OrthographicSize
        {
            get { return projector.orthographicSize; }
            set { projector.orthographicSize = value; }
        }
        #endregion
        #region IState
        /// <summary>
        /// The flag order must match GetState exactly: enabled, materials, aspect, far, fov, near,
        /// orthographic value, ortho size; then the payloads in the same order as their flags.
        /// </summary>
        public override void SetState(IReader reader)
        {
            BooleanReader booleanReader = new BooleanReader(reader);
            bool enabled = booleanReader.Read();
            bool readRenderQueueAndMaterial = booleanReader.Read();
            bool readAspectRatio = booleanReader.Read();
            bool readFarClipPlane = booleanReader.Read();
            bool readFieldOfView = booleanReader.Read();
            bool readNearClipPlane = booleanReader.Read();
            // Orthographic is stored as a value, not as a changed flag, so it is always applied.
            Orthographic = booleanReader.Read();
            bool readOrthographicSize = booleanReader.Read();
            // Material payload comes first in the stream, before any float, so it must be read
            // before the floats.
            if (readRenderQueueAndMaterial)
            {
                MaterialsInternal.SetState(reader);
            }
            if (readAspectRatio)
            {
                AspectRatio = reader.ReadSingle();
            }
            if (readFarClipPlane)
            {
                FarClipPlane = reader.ReadSingle();
            }
            if (readFieldOfView)
            {
                FieldOfView = reader.ReadSingle();
            }
            if (readNearClipPlane)
            {
                NearClipPlane = reader.ReadSingle();
            }
            if (readOrthographicSize)
            {
                OrthographicSize = reader.ReadSingle();
            }
            // Enabled is applied last, after all settings, so the projector becomes visible only
            // once fully restored.
            Enabled = enabled;
        }

        public override void GetState(IWriter writer)
        {
            BooleanWriter booleanWriter = new BooleanWriter(writer);
            // Only written once the collection exists and has been initialized, meaning materials
            // were touched; an untouched projector stores no material data.
            bool writeRenderQueueAndMaterial = materialCollection != null && materialCollection.Initialized && materialCollection.Initialized;
            booleanWriter.Write(Enabled);
            booleanWriter.Write(writeRenderQueueAndMaterial);
            // Exact float comparison: any change, however small, writes the value, and restoring
            // the same value back to the baseline writes nothing.
            bool writeAspectRatio = AspectRatio != originalAspectRatio;
            booleanWriter.Write(writeAspectRatio);
            bool writeFarClipPlane = FarClipPlane != originalFarClipPlane;
            booleanWriter.Write(writeFarClipPlane);
            bool writeFieldOfView = FieldOfView != originalFieldOfView;
            booleanWriter.Write(writeFieldOfView);
            bool writeNearClipPlane = NearClipPlane != originalNearClipPlane;
            booleanWriter.Write(writeNearClipPlane);
            booleanWriter.Write(Orthographic);
            bool writeOrthographicSize = OrthographicSize != originalOrthographicSize;
            booleanWriter.Write(writeOrthographicSize);
            // The flag block is closed before the payloads so the payload values follow it in the
            // stream.
            booleanWriter.Close();
            if (writeRenderQueueAndMaterial)
            {
                writer.Write(materialCollection);
            }
            if (writeAspectRatio)
            {
                writer.Write(AspectRatio);
            }
            if (writeFarClipPlane)
            {
                writer.Write(FarClipPlane);
            }
            if (writeFieldOfView)
            {
                writer.Write(FieldOfView);
            }
            if (writeNearClipPlane)
            {
                writer.Write(NearClipPlane);
            }
            if (writeOrthographicSize)
            {
                writer.Write(OrthographicSize);
            }
        }
        #endregion
    }
}
