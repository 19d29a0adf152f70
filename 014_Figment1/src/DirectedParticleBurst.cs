using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// A pooled particle system that's able to simulate a particle burst by being able to set a direction and speed to it
/// </summary>
public sealed class DirectedParticleBurst : MonoBehaviour, IPoolable
{
    //The minimum value for the start velocity
    public float startVelocity;
    //The ending max velocity
    public float endVelocity;
    //The minimum random multiplier to the end velocity
    public float minimumRandomFactor;
    //The max random multiplier to the end velocity
    public float maximumRandomFactor;

    //Velocity interpolation between start and end velocity given independent random factor
    public Interpolation velocityInterpolation;

    //The particle system to be simulated
    private ParticleSystem cachedParticleSystem;
    //Instance of cached particles
    private ParticleSystem.Particle[] particles;
    //The direction of the burst of particles
    private Vector3 direction;

    //Whether or not the system should be ticking or not
    private bool running;
    //Whether or not the system has had any particles at the time of the checking. Marks the worldly existence of particles.
    //This makes it so that the destruction of the system is only done when there are no particles but at least one particle has been observed
    //If you don't do this, the system will immediately destruct itself without warning because the first Update is called before the first particle of the system is simulated
    private bool particlesObserved;

    //The cached transform of the instance
    private Transform cachedTransform;

    /// <summary>
    /// Shortcut to getting and setting the position of the burst
    /// </summary>
    public Vector3 Position
    { 
        get
        {
            //One extra check for cheeky waiters
            if (cachedTransform != null)
                return cachedTransform.position;

            return Vector3Utility.zero;
        }
        set
        {
            if (cachedTransform != null)
                cachedTransform.position = value;
        }
    }
    /// <summary>
    /// Shortcut to getting and setting the rotation of the burst
    /// </summary>
    public Quaternion Rotation
    { 
        get 
        {
            if (cachedTransform != null)
                return cachedTransform.rotation;

            return QuaternionUtility.identity;
        }
        set
        {
            if (cachedTransform != null)
                cachedTransform.rotation = value;
        }
    }
    
    private void Awake()
    {
        //Initalize variables
        running = false;

        //Cache things
        cachedTransform = this.GetComponent<Transform>();
        cachedParticleSystem = this.cachedTransform.GetComponentInChildren<ParticleSystem>();

        //Initiate variables
        particles = new ParticleSystem.Particle[cachedParticleSystem.maxParticles];
    }

    private void Update()
    {
        UpdateVelocity();
    }

    private void UpdateVelocity()
    {
        if (!running)
        {
            return;
        }

        //Get the current particles
        int particleAmount = cachedParticleSystem.GetParticles(particles);

        // Freeing waits until particles have been seen, because the first updates after Activate
        // run before anything has been emitted.
        if(particleAmount <= 0)
        {
            if(particlesObserved)
            {
                PoolManager.Free(this);
                return;
            }
        }
        else
        {
            particlesObserved = true;
        }

        //Set particle
        for (int i = 0; i < particleAmount; i++)
        {
            ParticleSystem.Particle currentParticle = particles[i];

            //Make the random reproducible by setting the seed to the particles
            UnityEngine.Random.seed = (int)currentParticle.randomSeed;
            //Get a random factor
            float randomFactor = UnityEngine.Random.Range(minimumRandomFactor, maximumRandomFactor);

            // The progress used is age divided by total lifetime;
            // it runs from 0 at birth to 1 at death.
            particles[i].velocity = direction * (Interpolate.Get(startVelocity, endVelocity, (currentParticle.startLifetime - currentParticle.remainingLifetime) / (currentParticle.startLifetime), velocityInterpolation) * randomFactor);
        }

        //Set the particles
        cachedParticleSystem.SetParticles(particles, particleAmount);
    }

    /// <summary>
    /// Activate the burst with a direction to simulate
    /// </summary>
    /// <param name="direction"></param>
    public void Activate(Vector3 direction)
    {
        this.direction = direction;
        this.running = true;

        // Playing starts next frame, which is why the particlesObserved guard is needed.
        UnityExtensions.PlayNextFrame(cachedParticleSystem, this);
    }

    public void Allocate()
    {
        DoReset();
    }

    public void Free()
    {
        DoReset();
    }

    /// <summary>
    /// Called on both allocate and free, so a reused burst never starts with old particles or old
    /// flags.
    /// </summary>
    private void DoReset()
    {
        //Stop the particle system from simulating
        ParticleSystemHelper.StopNonAlloc(cachedParticleSystem, true, ParticleSystemStopBehavior.StopEmitting);
        ParticleSystemHelper.ClearNonAlloc(cachedParticleSystem, true);

        //Reset the simulator
        this.running = false;
        this.particlesObserved = false;
    }
}
