/*
 * Rotates a ControlledTransform around one axis in step with an interpolation value t. Each change
 * of t applies only the extra angle since the previous t, so successive sets add up to newT ×
 * degrees turned from the starting orientation. The single interpolatee under id 0 reads T and
 * writes through ChangeT, and SetState does the same, so networked state and local interpolation
 * move the transform in the same way. OnValidate and Reset keep the inspector fields usable.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Interpolation
{
    public class AxisRotateInterpolatable : InterpolateableStateBehaviour
    {
        [Tooltip("The Controlled Transform this interpolatee will rotate.")]
        public ControlledTransform controlledTransform;

        [Header("Rotation")]

        [Tooltip("The axis the Controlled Transform should rotate around.")]
        public Axis axis;

        [Tooltip("The direction the Controlled Transform should rotate around the axis.")]
        public RotationDirection direction;

        [Tooltip("The amount of degrees that should be rotated from t = 0 to t = 1.")]
        public float degrees;

        /// <summary>
        /// Last applied t; starts at 0, which ties the transform's orientation at load time to t =
        /// 0.
        /// </summary>
        private float t;

        private float T
        {
            get { return t; }
            set { ChangeT(value); }
        }

        private void OnValidate()
        {
            // Inspector edits are pulled back to valid enum members and a non-negative angle, so
            // ErrorCheck does not flag them later.
            axis = axis.GetNearestValid();
            direction = direction.GetNearestValid();
            degrees = degrees.ClampPositiveOrZero();
        }

        private void Reset()
        {
            controlledTransform = GetComponent<ControlledTransform>();
            axis = Axis.LocalYAxis;
            direction = RotationDirection.Clockwise;
            degrees = 360.0f;
        }

        protected void ChangeT(float newT)
        {
            // The rotation is relative, so only the difference is applied: with degrees 360,
            // moving t from 0.25 to 0.5 gives 180 − 90 = 90 degrees, and moving back to 0.25 turns
            // −90.
            float deltaDegrees = newT * degrees - t * degrees;
            // The direction enum's numeric value multiplies the delta, so it decides the sense of
            // the turn.
            controlledTransform.RotateAroundAxis(axis, (float)direction * deltaDegrees);
            // Stored after rotating so the next call measures its delta from this t.
            t = newT;
        }

        public override StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = builder.AddToBuilder(controlledTransform);
            builder = builder.AddToBuilderEnum(axis);
            builder = builder.AddToBuilderEnum(direction);
            builder = builder.AddToBuilderPositive(degrees, "Degrees");
            return builder;
        }

        protected override IInterpolateeCollection GetInterpolatees()
        {
            // The interpolatee inherits whether the ControlledTransform needs fixed update.
            return new InterpolateeDictionary()
            {
               { 0, new DelegateInterpolatee("Rotate", controlledTransform.RequiresFixedUpdate(), () => T, ChangeT) }                
            };
        }

        public override void SetState(IReader reader)
        {
            // Assigning T goes through ChangeT, so the transform turns to the received t rather
            // than only storing it.
            T = ReadT(reader);
        }

        public override void GetState(IWriter writer)
        {
            WriteT(writer, T);
        }
    }
}
