using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Figment1.Particles
{
    /// <summary>
    /// A particle is the smallest unit of a particle system; it holds all the data for a single
    /// tiny texture and contains an update function that updates its properties according to
    /// the time passed
    /// </summary>
    public class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Acceleration;

        /// <summary>
        /// How long this particle can be alive for. If it is alive for longer than Lifetime 
        /// then it is dead.
        /// </summary>
        private float lifetime;
        public float Lifetime
        {
            get { return lifetime; }
            set { lifetime = value; }
        }
        //use timer so we know to kill the particle
        float timeSinceStart;
        public float TimeSinceStart
        {
            get { return timeSinceStart; }
            set { timeSinceStart = value; }
        }

        //how much Xscaling I want to do with this guy
        private float scale;
        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        //how much Xrotation I want to do with this guy
        private float rotation;
        public float Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        private float rotationSpeed;
        public float RotationSpeed
        {
            get { return rotationSpeed; }
            set { rotationSpeed = value; }
        }

        /// <summary>
        /// Whether the particle is alive (i.e. if the time it has been alive for exceeds its lifetume).
        /// </summary>
        public bool Active { get { return TimeSinceStart < Lifetime; } }

        /// <summary>
        /// Initializes a particle. Moves it to a new position and gives it new velocity,
        /// acceleration, lifetime, scale, rotation speed, and rotation
        /// </summary>
        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration, float lifetime, float scale, float rotationSpeed, float rotation)
        {
            // TimeSinceStart is reset so a recycled particle is alive again.
            Position = position;
            Velocity = velocity;
            Acceleration = acceleration;
            Lifetime = lifetime;
            Scale = scale;
            RotationSpeed = rotationSpeed;
            TimeSinceStart = 0.0f;
            Rotation = rotation;
        }

        /// <summary>
        /// Update the particle using its position, velocity, and acceleration (as well as rotation and
        /// rotation speed).
        /// </summary>
        /// <param name="dt">Number of seconds that have passed since last update.</param>
        public void Update(float dt)
        {
            // increment velocity by acceleration
            Velocity += Acceleration * dt;
            // update position with new velocity
            Position += Velocity * dt;
            //update the rotation
            Rotation += RotationSpeed * dt;
            //update the timer
            TimeSinceStart += dt;
        }
        
    }
}
