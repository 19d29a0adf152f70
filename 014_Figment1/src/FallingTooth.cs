/*
 * Moves one pooled tooth in a straight line from its start to its destination over TimeToLocation
 * seconds, while a shadow grows at the landing point. Each frame it checks two things: arrival,
 * which plays the ground effects, and the player coming within damageRadius, which deals damage.
 * Both paths notify subscribers and call SplinterTooth. That method returns the tooth to the pool
 * and spawns a splintering copy, impact particles and a crack decal from their pools. Allocate
 * resets the spawn time and picks a scaled shadow object or a projector from the save
 * configuration, and Free clears subscribers.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class FallingTooth : MonoBehaviour, IPoolable
{
    public float damageRadius;
    public GameObject splinteringToothPrefab;
    public GameObject impactParticlePrefab;
    public GameObject impactCrackPrefab;
    public GameObject shadowProjector;

    public ControlledAudioSource fallingSounds;
    public ControlledAudioSource groundHit;
    public ControlledAudioSource playerHit;

    public CameraShake hitGroundShake;

    /// <summary>
    /// Shadow used in no-projector mode; its prefab scale is the full size it grows to.
    /// </summary>
    [SerializeField] private Transform shadow;
    private Vector3 maxShadowScale;

    public float shadowSize = 2f;
    public float shadowRotationSpeed = 90f;
    [Range(0f, 1f)]
    public float shadowStrength = 1f;

    private float timeToLocation;
    private int damage;

    private Vector3 startingPosition;
    private Vector3 fallingDestination;

    private float spawnTime;

    /// <summary>
    /// Invoked on landing or on a player hit and cleared when the tooth is freed to the pool.
    /// </summary>
    SafeAction<FallingTooth> destinationReached = new SafeAction<FallingTooth>();

    private Projector _shadowProjector;
    private Material projectorMat;

    private bool isAllocated;

    /// <summary>
    /// Passes += and -= through to DestinationReached so callers can use event syntax.
    /// </summary>
    public event System.Action<FallingTooth> OnDestinationReached {
        add {
            DestinationReached.Subscribe(value);
        }
        remove {
            DestinationReached.Unsubscribe(value);
        }
    }

    public FallingTooth(float timeToLocation, int damage)
    {
        this.timeToLocation = timeToLocation;
        this.damage = damage;
    }

    public void Awake()
    {
        _shadowProjector = shadowProjector.GetComponent<Projector>();
        // Works on a copy of the projector material, so changing its strength affects only this
        // tooth and not every projector that shares the asset.
        projectorMat = new Material(_shadowProjector.material);
        _shadowProjector.material = projectorMat;
        maxShadowScale = shadow.transform.localScale;
    }

    private void Start()
    {
        // Puts one instance of each impact effect into its pool ahead of first use.
        PoolManager.PreAllocate(splinteringToothPrefab, 1);
        PoolManager.PreAllocate(impactParticlePrefab, 1);
        PoolManager.PreAllocate(impactCrackPrefab, 1);
    }

    #region Cached Objects

    private Transform cachedTransform;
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
    public float TimeToLocation
    {
        get
        {
            return timeToLocation;
        }
        set
        {
            timeToLocation = value;
        }
    }

    public int Damage
    {
        get
        {
            return damage;
        }
        set
        {
            damage = value;
        }
    }

    public Vector3 StartingPosition
    {
        get
        {
            return startingPosition;
        }
        set
        {
            startingPosition = value;
        }
    }

    public Vector3 FallingDestination
    {
        get
        {
            return fallingDestination;
        }
        set
        {
            fallingDestination = value;
        }
    }

    /// <summary>
    /// Creates the action if the field is null.
    /// </summary>
    public SafeAction<FallingTooth> DestinationReached
    {
        get
        {
            if (destinationReached == null)
            {
                destinationReached = new SafeAction<FallingTooth>();
            }
            return destinationReached;
        }
    }

    private void Update()
    {
        if (!isAllocated)
        {
            return;
        }
        // With TimeToLocation 2 and 0.5 s elapsed, progress is 0.25. A zero time gives progress 1,
        // so the tooth lands on its first allocated frame.
        float fallProgress = timeToLocation == 0 ? 1 : (Time.time - spawnTime) / timeToLocation;

        // The shadow reaches full strength halfway through the fall: progress 0.25 gives 0.5, and
        // progress 0.5 or more gives 1.
        float currentShadowStrength = Mathf.Clamp01(fallProgress * 2f);

        // Vector3.Lerp clamps progress to 1, so the tooth stops at the destination rather than
        // passing it.
        CachedTransform.position = Vector3.Lerp(
            startingPosition,
            fallingDestination,
            fallProgress
        );

        if(SaveManager.Configuration.NoProjectorMode)
        {
            shadow.localScale = Vector3.Lerp(Vector3.zero, maxShadowScale, currentShadowStrength);
            // Lifted 0.1 above the destination so the shadow object sits just over the ground.
            shadow.position = fallingDestination + new Vector3(0f, 0.1f, 0f);
            shadow.Rotate(Vector3Utility.forward * Time.deltaTime * shadowRotationSpeed);
        }
        else
        {
            shadowProjector.transform.position = fallingDestination;
            shadowProjector.transform.Rotate(Vector3Utility.forward * Time.deltaTime * shadowRotationSpeed);
            _shadowProjector.orthographicSize = Mathf.Lerp(0, shadowSize, currentShadowStrength);
            // Sets "_Str" on the per-instance material copy made in Awake.
            _shadowProjector.material.SetFloat("_Str", currentShadowStrength);
        }

        // Arrival is checked first; on the landing frame the return skips the player check below.
        if (fallProgress >= 1.0f)
        {
            DestinationReached.Invoke(this);
            PlayHitEffect();
            SplinterTooth();
            return;
        }

        if (PlayerManager.PlayerExists)
        {
            // Aims at a point one controller height above the player's position. It compares
            // squared distance with the squared radius, which avoids a square root.
            var playerPos = PlayerManager.Position + PlayerManager.Controller.height * Vector3Utility.up;
            var directionToTarget = playerPos - CachedTransform.position;

            if (directionToTarget.sqrMagnitude <= damageRadius * damageRadius)
            {
                // Moves the tooth to the height of that aim point, so the splinter effects appear
                // where it met the player.
                CachedTransform.position += Vector3Utility.up * directionToTarget.y;
                PlayerManager.Health.Hit(damage, DamageType.PlayerSword, false);
                DestinationReached.Invoke(this);
                playerHit.Play();
                SplinterTooth();
            }
        }
    }

    private void PlayHitEffect()
    {
        // The ground sound and camera shake play only while in combat.
        if (CombatManager.InCombat)
        {
            groundHit.Play();
            CameraManager.CameraController.SetCameraShake(hitGroundShake, this);
        }
    }

    private void SplinterTooth()
    {
        fallingSounds.Stop();
        // The tooth goes back to the pool first; the effects below are then placed at its final
        // position.
        PoolManager.Free(CachedGameObject);

        if (splinteringToothPrefab != null)
        {
            var splinteringTooth = PoolManager.Allocate(splinteringToothPrefab).GetComponent<SplinteringTooth>();
            splinteringTooth.CachedTransform.position = CachedTransform.position;
            splinteringTooth.Splinter();
        }

        if (impactParticlePrefab != null)
        {
            var impactParticle = PoolManager.Allocate(impactParticlePrefab).GetComponent<FallingToothImpactParticle>();
            impactParticle.CachedTransform.position = CachedTransform.position;
            impactParticle.Play();

            // The crack decal is spawned inside the particle branch, so it only appears when
            // impactParticlePrefab is set.
            PoolManager.Allocate(impactCrackPrefab).transform.position = CachedTransform.position;
        }
    }

    #region IPoolable
    public void Allocate()
    {
        fallingSounds.Play();
        // Progress is measured from allocation; the zones set positions right after Allocate, in
        // the same frame.
        spawnTime = Time.time;
        isAllocated = true;
        shadow.gameObject.SetActive(SaveManager.Configuration.NoProjectorMode);
        shadowProjector.gameObject.SetActive(!SaveManager.Configuration.NoProjectorMode);
    }

    public void Free()
    {
        // Removing subscribers means each reuse starts with none.
        DestinationReached.Clear();
        isAllocated = false;
    }
    #endregion

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, damageRadius);
    }
}
