/*
 * Drives a pooled, thrown bomb. Initialize records the throw, FixedUpdate calls Launch once
 * throwDelay has passed, and HandleFixedUpdateState then steps the Traveling, Landing and Ticking
 * states until Explode runs and frees the bomb to the pool. While Landing or Ticking, a player's
 * trigger contact detonates it. A player hit through ReceiveDamage instead sends it back to the
 * sender or along the hitter's forward, and any such return flight ends in an explosion. Each
 * state change fires its BehaviourTriggerCollection with Sender. Pool hooks reset and hide the
 * bomb on allocation and drop subscribers on free.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Audio;

public abstract class GenericBombProjectile : MonoBehaviour, IHarmable, IPoolable
{
    public enum BombState
    {
        Idle,
        Traveling,
        Landing,
        Ticking
    }

    public LayerMask groundLayer;
    public float rotationSpeed;
    public float moveDuration;
    public float moveHeight;
    public bool flyStraightUp;
    public bool canReturnToSender;
    
    /// <summary>
    /// Distance the projectile is moved when struck in an angle which does not return the projectile to sender.
    /// </summary>
    [OptionalAttribute("canReturnToSender"), Tooltip("Distance the projectile is moved when struck in an angle which does not return the projectile to sender.")]
    public float strikeDistance;
    
    /// <summary>
    /// The maximum angle, relative to the player's forward, which the projectile will return to sender if struck.
    /// </summary>
    [OptionalAttribute("canReturnToSender")]
    public float maximumReturnAngle;

    public float explosionDelay = 2f;
    public BehaviourTriggerCollection onFired = new BehaviourTriggerCollection("Fired");
    public BehaviourTriggerCollection onLanding = new BehaviourTriggerCollection("Landing");
    public BehaviourTriggerCollection onTicking = new BehaviourTriggerCollection("Ticking");
    public BehaviourTriggerCollection onExploding = new BehaviourTriggerCollection("Exploding");

    public event System.Action<Vector3> OnExplode {
        add { onExplode.Subscribe(value); }
        remove { onExplode.Unsubscribe(value); }
    }
    
    public Splat bombSplat;
    public int explosionHitDamage;
    [SerializeField]
    public BitStringEnumMask strikeEffects2 = new BitStringEnumMask(typeof(StrikeEffect2));
    public BitStringEnumMask StrikeEffects => strikeEffects2;

    public bool despawnOnLoad = true;
    private SafeAction<Vector3> onExplode = new SafeAction<Vector3>();
    /// <summary>
    /// Seconds spent in Landing before HandleLanded moves the bomb to Ticking.
    /// </summary>
    private float landingTimeOut = 0.1f;
    protected BombState state;
    /// <summary>
    /// Absolute Time.time at which a Ticking bomb explodes, set by HandleLanded.
    /// </summary>
    protected float explosionTimeout;
    protected ProjectileTravel travel;
    protected IProjectileSender sender;
    /// <summary>
    /// True if the bomb is flying back to it's thrower.
    /// </summary>
    protected bool isReturningToSender;
    /// <summary>
    /// True if either flying back to sender, or launched at a non-harmful angle.
    /// </summary>
    protected bool isReturning;

    public string COLOR_FADE_PROPERTY = "_ColorLerp";

    public ParticleSystem trailParticles;
    public ParticleSystem landParticles;
    public MeshRenderer cachedMeshRenderer;
    public CapsuleCollider cachedCollider;
    public Rigidbody cachedRigidbody;
    public Projector shadow;
    protected Material material;
    public Renderer renderer;

    [Header("Projection")]
    public Texture2D projectorTexture;
    public ProjectorPoolable projectorPrefab;

    private float projectionDuration;
    private float throwDelay;
    /// <summary>
    /// Time of the last Initialize call; it holds a value only while a launch is pending, and
    /// FixedUpdate clears it when it launches.
    /// </summary>
    private float? throwInitiationTime;
    /// <summary>
    /// Last position handed to the rigidbody while traveling, used to offset the overlap test at
    /// landing.
    /// </summary>
    protected Vector3 targetPosition;
    private bool launched;
    private Vector3 origin;
    private Vector3 destination;
    private float landingTimer;
    private ColliderEvents colliderEvents;
    private Vector3 startingSize;

    private void Awake()
    {
         // Saved once so OnAllocate can restore the scale each time the bomb is reused from the
         // pool.
         startingSize = transform.localScale;
    }

    protected virtual void Start()
    {
        if (cachedCollider != null)
        {
            // The collider gets its own ColliderEvents component, so trigger enters on it are
            // routed to ColliderEventsTriggerEnter.
            colliderEvents = cachedCollider.gameObject.AddComponent<ColliderEvents>();
            colliderEvents.TriggerEnter += ColliderEventsTriggerEnter;
        }
        
        if (renderer != null)
        {
            // Renderer.material gives this renderer its own material instance, so the color fade
            // set in UpdateBombColor affects only this bomb.
            material = renderer.material;
        }

        RemoveActivatables();

        PoolManager.PreAllocate(projectorPrefab, 1);
        PoolManager.PreAllocate(bombSplat, 1);
    }

    private void Update()
    {
        UpdateBombColor();
    }

    private void OnValidate()
    {
        RemoveActivatables();
    }

    private void RemoveActivatables()
    {
        // Logs an error when one of the trigger collections reports that it had activatable
        // targets; this also runs in OnValidate so the editor reports it.
        if (onFired.SetActivatableTargetsToPingable() ||
            onLanding.SetActivatableTargetsToPingable() ||
            onTicking.SetActivatableTargetsToPingable() ||
            onExploding.SetActivatableTargetsToPingable())
        {
            Debug.LogErrorFormat("Activatable targets are nota allowed on {0}!", typeof(GenericBombProjectile).Name);
        }
    }

    public void SetState(IReader reader)
    {
        BooleanReader b = new BooleanReader(reader);
    }

    public void GetState(IWriter writer)
    {   
        BooleanWriter b = new BooleanWriter(writer);

        // Only a pending throw time is written; nothing is written once the bomb has launched.
        if (throwInitiationTime.HasValue)
        {
            writer.Write(throwInitiationTime.Value);
        }
    }

    protected virtual void FixedUpdate()
    {
        if (throwInitiationTime.HasValue)
        {
            // Clearing the time before Launch makes the launch happen once per Initialize.
            if (Time.time > throwInitiationTime.Value + throwDelay)
            {
                throwInitiationTime = null;
                Launch();
            }
        }

        // Before the first launch the state machine does not run, so an Idle bomb does nothing.
        if (launched)
        {
            HandleFixedUpdateState();
        }
    }

    private void ColliderEventsTriggerEnter(ColliderEvents colliderEvents, Collider collider)
    {
        // Contacts count only once the bomb has come down; a traveling bomb ignores them.
        switch (state)
        {
            case BombState.Landing:
            case BombState.Ticking:
                if (!isReturning)
                {
                    if (PlayerManager.IsPlayer(collider))
                    {
                        // Explode runs before the damage, so the explosion callbacks have fired by
                        // the time the player is hit.
                        Explode();
                        TryHurtPlayer();
                    }
                }
                else if ((object)collider.GetComponent<Transform>() == sender) 
                {
                    // sender auto detonate
                    Explode();
                }
                break;
        }
    }

    private void TryHurtPlayer()
    {
        if (explosionHitDamage != 0)
        {
            PlayerManager.Health.Hit(explosionHitDamage, DamageType.PlayerSword);
        }
    }

    private void OnPostLoad()
    {
        // this free should do nothing on PreAlloc, but if this is part of prefab spawned before load, we don't want it hanging around awkwardly
        PoolManager.Free(this);
    }
    
    private bool IntersectsExplosionTriggee()
    {
        // there's no reason to emulate the entire trigger area
        return CheckCapsule(cachedCollider, LayerUtility.LayerToMask(gameObject.layer), targetPosition - transform.position);
    }

    private static bool CheckCapsule(CapsuleCollider collider, int layerMask = Physics.DefaultRaycastLayers, Vector3 offset = default(Vector3))
    {
        float radius = collider.radius;
        Transform colliderTransform = collider.transform;
        // The capsule's straight segment is its height minus both end caps, split in half around
        // the center along the rotated up axis; for example, height 2 and radius 0.5 give a
        // segment of 1, so the sphere centers sit 0.5 above and below. A height shorter than
        // 2·radius becomes a single sphere.
        Vector3 halfSegment = colliderTransform.rotation * (Vector3Utility.up * (Mathf.Max(0f, collider.height - 2f * radius) / 2f));
        Vector3 top = offset + colliderTransform.position + halfSegment;
        Vector3 bottom = offset + colliderTransform.position - halfSegment;
        return PhysicsReplacement.CheckCapsule(top, bottom, radius, layerMask, QueryTriggerInteraction.UseGlobal);
    }

    private float Timer(float timer, float duration, System.Action onComplete)
    {
        // When called from FixedUpdate, Time.deltaTime is the fixed step. With 0.02 s steps and a
        // 0.1 s duration, the callback fires once the sum passes 0.1, around the sixth step, and
        // the timer restarts at zero.
        timer += Time.deltaTime;
        if (timer > duration)
        {
            timer = 0f;
            onComplete();
        }

        return timer;
    }

    private void HandleFixedUpdateState()
    {
        switch(state)
        {
            case BombState.Traveling:
                travel.Advance(Time.deltaTime);
                cachedRigidbody.MovePosition(travel.Position);
                targetPosition = travel.Position;
                if (travel.IsComplete)
                {
                    // Trail emission stops, but particles already emitted fade out on their own.
                    trailParticles.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
                    // Any return or deflected flight explodes on arrival, as does a landing that
                    // overlaps something on the bomb's layer.
                    if (isReturning || IntersectsExplosionTriggee())
                    {
                        if (isReturningToSender)
                        {
                            // The sender is told that the bomb came back before the explosion
                            // frees it.
                            sender.InvokeReturnedToSender();
                        }
                        Explode();
                    }
                    else
                    {
                        // With no explosion delay there is no Landing or Ticking phase; the bomb
                        // blows up where it lands.
                        if (explosionDelay > 0)
                        {
                            landParticles.PlayNonAlloc(true);
                            SetBombState(BombState.Landing);
                        }
                        else
                        {
                            Explode();
                        }
                    }
                }
                break;            
            case BombState.Ticking:
                if (Time.time > explosionTimeout) Explode();
                break;            
            case BombState.Landing:
                // landingTimer is kept across fixed steps and returned to zero when the timeout
                // fires.
                landingTimer = Timer(landingTimer, landingTimeOut, HandleLanded);
                break;
        }
    }

    protected virtual void Explode()
    {
        onExploding.Invoke(Sender);

        CreateSplat();

        // check for ground position at who will effect what is in explosion radius
        Vector3 impactPoint = transform.position;
        // The ray starts one unit above the bomb so it still finds the ground when the bomb sits
        // at or slightly under it; with no hit, the bomb's own position is used.
        if (Physics.Raycast(transform.position.AddY(1f), Vector3Utility.down, out RaycastHit hit, float.PositiveInfinity, groundLayer))
        {
            impactPoint = hit.point;
        }

        // Subscribers must be invoked before Free, because OnFree clears this action.
        onExplode.Invoke(impactPoint);

        // remove the bomb
        PoolManager.Free(this);
    }

    protected void HandleLanded()
    {
        if (travel.IsComplete)
        {
            landingTimer = 0;
            // The explosion time is absolute, so UpdateBombColor can recover the ticking start as
            // explosionTimeout - explosionDelay.
            explosionTimeout = Time.time + explosionDelay;
            SetBombState(BombState.Ticking);
        }
    }

    /// <summary>
    /// Prepares a throw from origin to destination. The flight starts from FixedUpdate after
    /// throwDelay seconds, and projectionDuration is passed to the target marker.
    /// </summary>
    public void Initialize(Vector3 origin, Vector3 destination, IProjectileSender sender, float throwDelay = 0f, float projectionDuration = 0f)
    {
        this.sender = sender;
        this.origin = origin;
        this.destination = destination;
        transform.position = origin;

        isReturning = false;
        isReturningToSender = false;

        this.throwInitiationTime = Time.time;
        this.throwDelay = throwDelay;
        this.projectionDuration = projectionDuration;

        // A kinematic Rigidbody is added when none exists, so MovePosition can move the bomb
        // during travel.
        cachedRigidbody = gameObject.GetComponent<Rigidbody>();
        if (cachedRigidbody == null)
        {
            cachedRigidbody = gameObject.AddComponent<Rigidbody>();
            cachedRigidbody.isKinematic = true;
        }
        
        if (projectorPrefab != null)
        {
            ProjectTarget(destination);
        }
    }

    protected void UpdateBombColor()
    {
        if (material == null) return;
        // States other than Traveling and Ticking show no fade.
        float colorFade = 0f;
        switch (state)
        {
            case BombState.Traveling:
                if (explosionDelay <= 0)
                {
                    // A bomb without a ticking phase fades during its flight instead, from 0 at
                    // travel start to 1 after moveDuration.
                    colorFade = Mathf.Clamp01((Time.time - travel.StartTime) / moveDuration);
                }
                break;
            case BombState.Ticking:
                if (explosionDelay > 0)
                {
                    float tickingStartTime = explosionTimeout - explosionDelay;
                    // For example, with explosionDelay 2, one second into ticking the fade is 0.5,
                    // and it reaches 1 at the explosion.
                    colorFade = Mathf.Clamp01((Time.time - tickingStartTime) / explosionDelay);
                }
                break;
        }

        material.SetFloat(COLOR_FADE_PROPERTY, colorFade);
    }

    public void Launch()
    {
        // Uses the origin and destination stored by Initialize; flyStraightUp affects only this
        // first flight, not return or deflected flights.
        var v = new ProjectileTravel(moveDuration, rotationSpeed, moveHeight, origin, destination, flyStraightUp);
        launched = true;
        Travel(v);
    }

    private void ProjectTarget(Vector3 destination)
    {
        ProjectorPoolable projector = PoolManager.Allocate(projectorPrefab);
        // The marker frees itself back to its pool when its activation ends.
        projector.freeSelfOnComplete = true;
        projector.Position = destination;
        projector.SetTexture(projectorTexture);
        projector.Activate(projectionDuration);
    }

    public void ReturnToSender()
    {
        if (canReturnToSender)
        {
            // The flight ends at the sender's position as read at the moment of the hit.
            ProjectileTravel travel = new ProjectileTravel(moveDuration, rotationSpeed, moveHeight, transform.position, sender.Position);
            isReturningToSender = true;
            isReturning = true;
            
            sender.InvokeReturningToSender();
            
            Travel(travel);
        }
    }
    
    public void SendOutOfBounds(Vector3 direction)
    {
        if (canReturnToSender)
        {
            // Deflected flights go strikeDistance along the given direction from the current
            // position.
            Vector3 destination = transform.position + direction * strikeDistance;
            ProjectileTravel t = new ProjectileTravel(moveDuration, rotationSpeed, moveHeight, transform.position, destination);
            isReturningToSender = false;
            isReturning = true;
            
            Travel(t);
        }
    }
    
    protected void Travel(ProjectileTravel travel)
    {
        // Travel also fires onFired through SetBombState, so return and deflected flights trigger
        // it again.
        landingTimer = 0;
        SetVisibility(true);
        this.travel = travel;
        trailParticles.PlayNonAlloc(true);
        SetBombState(BombState.Traveling);
    }

    protected virtual void DoReset()
    {
        launched = false;
        throwInitiationTime = null;
        trailParticles.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
        trailParticles.ClearNonAlloc(true);
        landParticles.StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
        landParticles.ClearNonAlloc(true);
        // The collider is put back to trigger mode, which the contact handling relies on.
        cachedCollider.isTrigger = true;
        // Idle invokes no trigger collection in SetBombState.
        SetBombState(BombState.Idle);
        SetVisibility(false);
    }

    /// <summary>
    /// Returns the sender of this projectile behaviour. If the sender does not
    /// inherit from StateBehaviour this property returns null and logs an error.
    /// </summary>
    protected ErrorLessStateBehaviour Sender {
        get {
            // Each read performs the cast, so every use with a sender of another type logs the
            // error again and gets null.
            ErrorLessStateBehaviour sb = sender as ErrorLessStateBehaviour;
            
            if (sb == null) 
                this.Error("Sender {0} of BombProjectile is not a StateBehaviour", 
                    sender
                );

            return sb;
        }
    }

    
    protected virtual void SetBombState(BombState newState)
    {
        state = newState;
        // Idle gets no callback; exploding has its own collection, invoked in Explode.
        switch (state)
        {
            case BombState.Traveling:
                onFired.Invoke(Sender);
                break;
            case BombState.Landing:
                onLanding.Invoke(Sender);
                break;
            case BombState.Ticking:
                onTicking.Invoke(Sender);
                break;
        }
    }

    private void CreateSplat()
    {
        // The splat is placed only when the downward ray hits ground; with no hit, none is
        // spawned.
        if (bombSplat == null) return;

        // check for ground position at who will effect what is in explosion radius
        if (Physics.Raycast(transform.position.AddY(1f), Vector3Utility.down, out RaycastHit hit, float.PositiveInfinity, groundLayer))
        {
            Splat s = PoolManager.Allocate(bombSplat);
            Transform t = s.GetComponent<Transform>();
            t.position = hit.point;
            t.rotation = transform.rotation;
            s.Activate();
        }
    }

    protected virtual void OnAllocate()
    {
        // Restores the scale saved in Awake so changes made during a previous use don't carry
        // over.
        transform.localScale = startingSize;
        state = BombState.Idle;
        HarmableManager.Add(this, cachedCollider);

        if (despawnOnLoad)
        {
            // Subscribes to the save system's post-load event so the bomb can free itself after a
            // load; OnFree unsubscribes.
            SaveManager.OnPostLoad += OnPostLoad;
        }
        DoReset();
    }

    protected virtual void OnFree()
    {
        onExplode.Clear();
        SaveManager.OnPostLoad -= OnPostLoad;
        HarmableManager.Remove(this);
    }

    public void Allocate() => OnAllocate();
    public void Free() => OnFree();

    private void SetVisibility(bool visible)
    {
        // Hiding disables the collider too, so a hidden bomb gets no contacts.
        if(cachedMeshRenderer!=null) cachedMeshRenderer.enabled = visible;
        if (cachedCollider != null) cachedCollider.enabled = visible;
        if (shadow != null) shadow.enabled = visible;
    }

    /// <summary>
    /// The bomb reports itself as harmable only when it can be struck back, matching ReceiveDamage,
    /// which ignores hits otherwise.
    /// </summary>
    public bool IsHarmable => canReturnToSender;
    public Bounds Bounds => cachedCollider.bounds;

    public bool ReceiveDamage(int amount, Component source, DamageType damageType)
    {
        // Only a player hit counts, and only while the bomb is Landing or Ticking; true means the
        // hit redirected the bomb.
        if (canReturnToSender && sender != null && PlayerManager.IsPlayer(source))
        {
            switch (state)
            {
                case BombState.Ticking:
                case BombState.Landing:
                    
                    Vector3 forward = source.GetComponent<Transform>().forward;
                    // The hitter's forward is compared with the flattened direction to the sender.
                    // With maximumReturnAngle 45, a 30° hit sends the bomb back to the sender and
                    // a 90° hit deflects it along forward.
                    Vector3 toSender = (sender.Position - transform.position).ReplaceY(0).normalized;
                    if (Vector3.Angle(forward, toSender) <= maximumReturnAngle)
                    {
                        ReturnToSender();
                    }
                    else
                    {
                        SendOutOfBounds(forward);
                    }

                    return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Step-driven flight path: t runs from 0 to 1 at 1/duration per second along a quadratic
    /// Bézier arc, with rotation turned toward the horizontal heading.
    /// </summary>
    public struct ProjectileTravel
    {
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }
        public float StartTime { get; private set; }
        private float rotationSpeed;
        private float moveSpeed;
        private float height;
        private Vector3 origin;
        private Vector3 destination;
        private bool flyStraightUp;
        private float t;

        public ProjectileTravel(float duration, float rotationSpeed, float height, Vector3 origin, Vector3 destination, bool flyStraightUp = false) : this()
        {
            t = 0;
            this.rotationSpeed = rotationSpeed;
            // A zero duration gives an infinite speed, so the first Advance completes the flight.
            this.moveSpeed = 1f / duration;
            this.height = height;
            this.origin = origin;
            this.destination = destination;
            this.flyStraightUp = flyStraightUp;
            Vector2 flatXZ = destination.xz() - origin.xz();
            targetDirection = Quaternion.LookRotation(new Vector3(flatXZ.x, 0f, flatXZ.y));
            StartTime = Time.time;
        }
        
        private Quaternion targetDirection;

        public void Advance(float deltaTime)
        {
            // For example, with a duration of 0.5 and 0.02 s steps, t grows by 0.04 a step and
            // completes after 25 steps.
            t = Mathf.MoveTowards(t, 1, moveSpeed * deltaTime);

            Vector3 ctrl = destination;
            Vector3 start = origin;
            // With flyStraightUp, the first half rises vertically above the origin and the second
            // half falls vertically onto the destination. At t = 0.5 both halves give the same
            // height, but the horizontal position jumps from above the origin to above the
            // destination.
            if (flyStraightUp)
            {
                // bezier 
                if (t < 0.5f)
                {
                    ctrl.x = origin.x;
                    ctrl.z = origin.z;
                }
                else
                {
                    start.x = destination.x;
                    start.z = destination.z;
                }
            }
            
            Position = GetQuadraticCoordinates(t, start, ctrl);
            Rotation = Quaternion.RotateTowards(Rotation, targetDirection, rotationSpeed * deltaTime);
        }

        public bool IsComplete => t >= 1;
        
        private Vector3 GetQuadraticCoordinates(float t, Vector3 p0, Vector3 p1) {
            // The control point is the midpoint raised to the end height plus height. For example,
            // p0 (0,0,0), p1 (10,0,0) and height 4 give control (5,4,0), and t = 0.5 yields
            // (5,2,0), so the peak is half of height.
            Vector3 ctrl = (p0 + p1) / 2;
            ctrl.y = p1.y + height;
            return Mathf.Pow((1-t), 2) * p0 + 2 * t * (1 - t) * ctrl + Mathf.Pow(t,2) * p1;
        }
    }
}
