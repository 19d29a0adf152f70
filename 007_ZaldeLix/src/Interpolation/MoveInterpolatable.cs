/*
 * Moves a ControlledTransform along a straight line between two targets according to an
 * interpolation value t, unclamped so values outside 0 to 1 extrapolate. LocalPosition targets are
 * captured once in Awake; other target types are recomputed every time t is set, so the move
 * follows end points that shift at runtime. The single interpolatee under id 0, and SetState, both
 * go through SetT, while GetState writes the stored t with the base class's compact encoding.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Text;
using UnityEngine;

namespace ZaldeLix.Interpolation
{
    /// <summary>
    /// A component that can move a controlled transform.
    /// </summary>
    public class MoveInterpolatable : InterpolateableStateBehaviour
    {
        [Tooltip("The controlled transform this interpolatee will move.")]
        public ControlledTransform controlledTransform;

        [Tooltip("The position of the controlled transform at t equals zero.")]
        public BehaviourMoveTarget origin;

        [Tooltip("The position of the controlled transform at t equals one.")]
        public BehaviourMoveTarget destination;

        private Vector3 originPosition;
        private Vector3 destinationPosition;
        /// <summary>
        /// Last t applied by SetT; GetState writes this value.
        /// </summary>
        private float t;

        private float T
        {
            get { return t; }
            set { SetT(value); }
        }

        private Vector3 OriginPosition
        {
            // LocalPosition origins use the position cached in Awake; any other type is
            // re-evaluated against the transform on every read.
            get { return origin.type == MoveTarget.MoveTargetType.LocalPosition ? originPosition : origin.GetDestination(controlledTransform.transform); }
        }

        private Vector3 DestinationPosition
        {
            // Same rule as OriginPosition, applied to the destination.
            get { return destination.type == MoveTarget.MoveTargetType.LocalPosition ? destinationPosition : destination.GetDestination(controlledTransform.transform); }
        }

        public bool IsEndPointDynamic
        {
            // True when either end is a Transform target, whose position can change between calls.
            get { return origin.type == MoveTarget.MoveTargetType.Transform || destination.type == MoveTarget.MoveTargetType.Transform ; }
        }

        private void Reset()
        {
            controlledTransform = GetComponent<ControlledTransform>();
            origin = new BehaviourMoveTarget();
            destination = new BehaviourMoveTarget();
        }

        private void Awake()
        {
            if(controlledTransform == null)
            {
                Debug.LogError("Missing Controlled Transform");
            }

            // Cached here so LocalPosition end points keep the values evaluated at Awake, even
            // after the transform has been moved by SetT.
            originPosition = origin.GetDestination(controlledTransform.transform);
            destinationPosition = destination.GetDestination(controlledTransform.transform);
        }

        private void EnsureControlledTransform()
        {
            if (controlledTransform == null)
            {
                controlledTransform = GetComponentInChildren<ControlledTransform>();
            }
        }

        protected void SetT(float newT)
        {
            // Position is set absolutely from the two ends: with origin (0,0,0), destination
            // (10,0,0) and t 1.5 the result is (15,0,0), and the t stored before does not matter.
            controlledTransform.Position = Vector3.LerpUnclamped(OriginPosition, DestinationPosition, newT);
            t = newT;
        }

        public override StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = builder.AddToBuilder(controlledTransform);
            builder = origin.ErrorCheck(builder, controlledTransform.GetTransform());
            builder = destination.ErrorCheck(builder, controlledTransform.GetTransform());
            return builder;
        }

        protected override IInterpolateeCollection GetInterpolatees()
        {
            // Uses the constructor without a fixed-time flag, so this interpolatee reports that it
            // does not need fixed time.
            return new InterpolateeDictionary()
            {
               { 0, new DelegateInterpolatee("Move", () => T, SetT) }                
            };
        }

        public override void SetState(IReader reader)
        {
            // Assigning T calls SetT, so the received t moves the transform at once.
            T = ReadT(reader);
        }

        public override void GetState(IWriter writer)
        {
            WriteT(writer, T);
        }
    }
}
