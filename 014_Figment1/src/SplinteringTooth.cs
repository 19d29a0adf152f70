/*
 * Breaks a tooth into rigidbody pieces that fly apart. After timeToDespawn seconds it puts a
 * disappear particle at each piece and returns itself to the pool. Awake records each child
 * rigidbody's local pose, and Allocate restores those poses and clears velocities. Splinter pushes
 * and spins every piece at random and starts the despawn timer. The falling tooth allocates it,
 * places it, and then calls Splinter.
 */
using UnityEngine;

public sealed class SplinteringTooth : MonoBehaviour, IPoolable
{
    #region Types

    /// <summary>
    /// Holds a piece's local position and rotation from Awake, so a reused instance starts
    /// assembled.
    /// </summary>
    struct ChildPart
    {
        public GameObject gameObject;
        public Rigidbody rigidBody;
        public Vector3 startPosition;
        public Quaternion startRotation;
        public Transform transform;

        public ChildPart(GameObject gameObject, Rigidbody rigidBody, Vector3 startPosition, Quaternion startRotation)
        {
            this.gameObject = gameObject;
            this.rigidBody = rigidBody;
            this.startPosition = startPosition;
            transform = gameObject.transform;
            this.startRotation = startRotation;
        }

        /// <summary>
        /// Clears linear and angular velocity along with the pose, so pieces carry no motion over
        /// from their last use.
        /// </summary>
        public void DoReset()
        {
            transform.localPosition = startPosition;
            rigidBody.velocity = Vector3.zero;
            rigidBody.angularVelocity = Vector3.zero;
            transform.localRotation = startRotation;
        }
    }

    #endregion

    /// <summary>
    /// X and Z use ranges centred on zero while Y is fixed, so each piece is pushed up by forceY
    /// plus a random sideways push; forceXRange 200 gives an x force between -200 and 200.
    /// </summary>
    public float forceXRange = 200f;
    public float forceY = 500f;
    public float forceZRange = 200f;

    public float torqueXRange = 200f;
    public float torqueY = 500f;
    public float torqueZRange = 200f;

    public float timeToDespawn = 2f;

    public GameObject disappearParticlePrefab;

    float splinterTime;

    #region Cached Objects

    Transform cachedTransform;
    public Transform CachedTransform
    {
        get
        {
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    private GameObject cachedGameObject;
    public GameObject CachedGameObject
    {
        get
        {
            if (cachedGameObject == null)
            {
                cachedGameObject = gameObject;
            }
            return cachedGameObject;
        }
    }

    #endregion

    ChildPart[] childParts;

    bool isAllocated;

    private void Awake()
    {
        // GetComponentsInChildren also returns a rigidbody on this object itself, if it has one.
        var childRigidbodies = GetComponentsInChildren<Rigidbody>();
        childParts = new ChildPart[childRigidbodies.Length];
        for (int i = 0; i < childRigidbodies.Length; i++)
        {
            Rigidbody rigidBody = childRigidbodies[i];
            GameObject gameObject = rigidBody.gameObject;
            var startPosition = gameObject.transform.localPosition;
            var startRotation = gameObject.transform.localRotation;
            childParts[i] = new ChildPart(gameObject, rigidBody, startPosition, startRotation);
        }
    }

    private void Start()
    {
        PoolManager.PreAllocate(disappearParticlePrefab, 1);
    }

    private void Update()
    {
        // Time is counted from the last Splinter call.
        if (isAllocated && Time.time - splinterTime > timeToDespawn)
        {
            Disappear();
        }
    }

    public void Splinter()
    {
        foreach (ChildPart childPart in childParts)
        {
            childPart.rigidBody.AddForce(
                Random.Range(-forceXRange, forceXRange),
                forceY,
                Random.Range(-forceZRange, forceZRange)
            );

            childPart.rigidBody.AddTorque(
                Random.Range(-torqueXRange, torqueXRange),
                torqueY,
                Random.Range(-torqueZRange, torqueZRange)
            );
        }

        splinterTime = Time.time;
    }

    public void Disappear()
    {
        foreach (ChildPart childPart in childParts)
        {
            // Places one particle at each piece's current world position.
            var particle = PoolManager.Allocate(disappearParticlePrefab).GetComponent<FallingToothDisappearParticle>();
            particle.CachedTransform.position = childPart.transform.position;
            particle.Play();
        }
        PoolManager.Free(CachedGameObject);
    }

    #region IPoolable
    public void Allocate()
    {
        foreach (ChildPart childPart in childParts)
        {
            childPart.DoReset();
        }
        isAllocated = true;
    }

    public void Free()
    {
        isAllocated = false;
    }
    #endregion
}
