using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using System.Text;
using UnityEngine;
using UnityEngine.AI;

namespace ZaldeLix
{
    /// <summary>
    /// A component to implement a movement and follow-up behaviour for a character.
    /// 
    /// The primary component of the character, such as its kinematic rigid body component, may not be
    /// directly affected by the nav mesh agent component itself. Instead it should override that component
    /// completely.
    /// This class helps automating the ridgid body component and the nav mesh agent to act as one
    /// component.
    /// Calls to move the game object that the nav agent component is attached to will be redirected to the
    /// primary one. 
    /// </summary>
    public sealed class ManualNavMeshAgent : MonoBehaviour, IErrorCheck
    {
        /// <summary>
        /// The controlled transform to apply movement to.
        /// </summary>
        [Tooltip("The controlled transform to apply movement to")]
        public ControlledTransform controlledTransform;

        /// <summary>
        /// The nav mesh agent to control.
        /// </summary>
        [Tooltip("The nav mesh agent to control")]
        public NavMeshAgent navMeshAgent;

        /// <summary>
        /// Gets whether the destination is reached
        /// </summary>
        public bool IsDestinationReached => Vector3Utility.SquaredDistanceXZ(Position, navMeshAgent.destination) <= navMeshAgent.stoppingDistance * navMeshAgent.stoppingDistance;

        /// <summary>
        /// Gets the delta position to move in a fixed update cycle
        /// </summary>
        public Vector3 DeltaPosition => navMeshAgent.nextPosition - Position;

        /// <summary>
        /// Gets the position that this character is located at
        /// </summary>
        public Vector3 Position => controlledTransform.Position;

        /// <summary>
        /// Gets or sets the destination of this character
        /// </summary>
        public Vector3 Destination
        {
            get => navMeshAgent.destination;
            set => navMeshAgent.destination = value;
        }

        /// <summary>
        /// Gets or sets the movement speed of this character
        /// </summary>
        public float MovementSpeed
        {
            get => navMeshAgent.speed;
            set => navMeshAgent.speed = value;
        }

        /// <summary>
        ///  Gets or sets the rotation speed of this character
        /// </summary>
        public float RotationSpeed
        {
            get => navMeshAgent.angularSpeed;
            set => navMeshAgent.angularSpeed = value;
        }

        /// <summary>
        /// Gets or sets the acceleration when moving
        /// </summary>
        public float MovementAcceleration
        {
            get => navMeshAgent.acceleration;
            set => navMeshAgent.acceleration = value;
        }
        /// <summary>
        /// Gets or sets the distance to the destination needed to be reached
        /// </summary>
        public float StoppingDistance
        {
            get => navMeshAgent.stoppingDistance;
            set => navMeshAgent.stoppingDistance = value;
        }

        public StringBuilder ErrorCheck(StringBuilder builder)
        {
            builder = Utility.ErrorCheckUtility.AddToBuilderNotNull(builder, navMeshAgent, "Nav Mesh Agent");
            builder = Utility.ErrorCheckUtility.AddToBuilderNotNull(builder, controlledTransform, "Controlled Transform");
            return builder;
        }

        /// <summary>
        /// Stops the nav mesh agent from updating the position and rotation of its transform by itself
        /// </summary>
        private static void SetupAgent(NavMeshAgent navMeshAgent)
        {
            // The agent only plans the path. Position and rotation are applied by this component
            // through controlledTransform.
            navMeshAgent.updatePosition = false;
            navMeshAgent.updateRotation = false;
        }

        private void Awake()
        {
            // This must run before any Move call. Otherwise the agent would also move the
            // transform itself.
            SetupAgent(navMeshAgent);
        }

        /// <summary>
        /// Clears the references to the nav mesh agent and the controlled transform
        /// </summary>
        private void Reset()
        {
            // Unity calls Reset when the component is added or reset in the inspector, so both
            // references must be assigned again.
            navMeshAgent = null; 
            controlledTransform = null;
        }

        /// <summary>
        /// Sets the destination on the nav mesh agent to the given destination.
        /// </summary>
        /// <param name="destination"></param>
        /// <returns></returns>
        public bool SetDestination(Vector3 destination)
        {
            // Returns false when the agent cannot accept the destination, for example when it is
            // not on a nav mesh.
            return navMeshAgent.SetDestination(destination);
        }

        /// <summary>
        /// Moves this manual nav mesh agent by the delta position calculated by the nav mesh agent
        /// </summary>
        public void Move()
        {
            // The agent's nextPosition is the simulated step. Its difference from the real
            // position gives the direction to move.
            Vector3 delta = DeltaPosition;
            // A zero delta skips the step. Quaternion.LookRotation needs a direction that is not
            // zero.
            if (delta != Vector3Utility.zero)
            {
                // Immediately rotate towards the delta position
                RotateTowards(delta);

                // Immediately move towards the delta position
                Move(controlledTransform.Forward * (navMeshAgent.speed * Time.deltaTime));
            }
        }

        /// <summary>
        /// Moves this manual nav mesh agent by the positional velocity specified
        /// </summary>
        /// <param name="velocity"></param>
        public void Move(Vector3 velocity)
        {
            if (velocity != Vector3Utility.zero)
            {
                // Zero velocity is skipped, so the agent is not synchronized again without a
                // reason.
                MoveTo(Position + velocity);
            }
        }

        /// <summary>
        /// Warps the actual character it is controlling to the position on the nav mesh
        /// </summary>
        /// <param name="position">The position to warp the character to</param>
        public void WarpPosition(Vector3 position)
        {
            controlledTransform.WarpPosition(position);
            // Without synchronizing, the agent would keep simulating from its old position and the
            // next delta would snap back.
            SynchronizePosition();
        }

        /// <summary>
        /// Moves the character to the given position and synchronizes the navigation mesh agent with it
        /// </summary>
        private void MoveTo(Vector3 position)
        {
            // The real position is set first, then written back so the agent continues from where
            // the character actually is.
            controlledTransform.Position = position;
            SynchronizePosition();
        }

        /// <summary>
        /// Rotates the character towards the given direction
        /// </summary>
        private void RotateTowards(Vector3 direction)
        {
            // The turn is limited to angularSpeed degrees per second, scaled by the frame time.
            controlledTransform.Rotation = Quaternion.RotateTowards(controlledTransform.Rotation, Quaternion.LookRotation(direction), navMeshAgent.angularSpeed * Time.deltaTime);
        }

        /// <summary>
        /// Sets the rotation of the character
        /// </summary>
        private void RotateTo(Quaternion rotation)
        {
            controlledTransform.Rotation = rotation;
        }

        private void SynchronizePosition()
        {
            // Writing nextPosition keeps the agent's internal position in line with the character,
            // because updatePosition is off.
            navMeshAgent.nextPosition = Position;
        }
    }
}
