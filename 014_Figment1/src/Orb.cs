/*
 * Base for pooled orbs that travel along a BezierLine. Each frame t advances toward targetT at
 * Speed per second and is mapped through MoveInterpolation to a distance-normalized point on the
 * path. Making the orb collectable starts its despawn timer. While it is collectable, a trigger
 * stay with the player runs OnPickup, which moves it along one of the player's pickup paths.
 * Arrival there runs HandlePlayerReached and the subclass's OnOrbCollected. Pool allocation and
 * freeing both reset all flags and event subscribers, and the collectable, picked-up and collected
 * flags feed three behaviour trigger collections.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;
using System;
using UnityEngine;

/// <summary>
///     An orb that moves on a <see cref="BezierLine" />.
///     <para> Will remain on the <see cref="BezierLine" /> path after reaching the destination. Indefinitely. </para> 
/// </summary>
[RequireComponent(typeof(ControlledTransform))]
public abstract class Orb : ErrorLessStateBehaviour, IPoolable, IActivationNode
{
    /// <summary>
    ///     The amount of [something] this orb will give.
    /// </summary>
    [Tooltip("The amount of [something] this orb will give.")]
    public int valuePoints;

    public ExtendedCurve pathInterpolation;

    /// <summary>
    ///     Duration in seconds before despawning after landing.
    /// </summary>
    [Tooltip("Duration in seconds before despawning after landing.")]
    public float durationBeforeDespawn = Mathf.Infinity;

    /// <summary>
    /// Seconds for one full traversal: Speed is 1 / duration, so 0.1 gives 10 and a path takes 0.1
    /// s.
    /// </summary>
    public float duration = 0.1f;
    public TInterpolator colorInterpolator;

    public BehaviourTriggerCollection onCollectableBehaviour = new BehaviourTriggerCollection("On collectable");
    public BehaviourTriggerCollection onPickupBehaviour = new BehaviourTriggerCollection("On picked up");
    public BehaviourTriggerCollection onCollectedBehaviour = new BehaviourTriggerCollection("On collected / reached player ");

    protected BezierLine path;
    /// <summary>
    /// Progress along the path from 0 to 1; t chases targetT and the orb moves only while they
    /// differ.
    /// </summary>
    protected float t;
    protected float targetT;
    protected float lastT;
    protected Vector3 lastPosition;
    
    protected ControlledTransform controlledTransform;
    protected Transform endPathPoint;
    
    /// <summary>
    /// Records valuePoints on the first reset and is never overwritten afterwards; it is saved with
    /// the state.
    /// </summary>
    private int? prefabValuePoints;
    /// <summary>
    /// Infinity until the orb becomes collectable, so the orb cannot despawn before then.
    /// </summary>
    private float despawnTime;
    private bool canBeCollected;
    private bool pickedUp;
    private bool collected;
    private SafeAction onDespawned = new SafeAction();
    private SafeAction<Orb> onReachedDestination = new SafeAction<Orb>();

    public event Action OnDespawned
    {
        add { onDespawned.Subscribe(value); }
        remove { onDespawned.Unsubscribe(value); }
    }
    public event Action<Orb> OnReachedDestination
    {
        add { onReachedDestination.Subscribe(value); }
        remove { onReachedDestination.Unsubscribe(value); }
    }
    
    public override IIdentifiableStateType StateBehaviourType { get { return IIdentifiableStateType.Normal; } }
    
    protected virtual ExtendedCurve MoveInterpolation { get { return pathInterpolation; } }

    protected void Awake()
    {
        controlledTransform = GetComponent<ControlledTransform>();
        targetT = 0f;
        t = targetT;
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }
    
    public void Move(BezierLine path, Action<Orb> destinationReachedCallback = null, Transform endPoint = null)
    {
        // Clears any earlier end clamp and collection. The path's first point is moved to the
        // orb's current position so the path starts where the orb is.
        endPathPoint = null;

        CanBeCollected = false;
        this.path = path;

        BezierPoint startPoint = path.BezierPoints[0];
        if (endPoint != null)
            endPathPoint = endPoint;

        startPoint.CachedTransform.position = GetPosition();
        targetT = 1f;
        t = 0f;

        if (destinationReachedCallback != null)
        {
            // Removing before adding avoids a duplicate subscription when the same callback is
            // passed again.
            OnReachedDestination -= destinationReachedCallback;
            OnReachedDestination += destinationReachedCallback;
        }
    }

    /// <summary>
    ///     Wether or not the orb can be collected (by the player).
    /// </summary>
    public virtual bool CanBeCollected
    {
        get { return canBeCollected; }
        set
        {
            // Only setting true restarts the despawn timer and fires onCollectableBehaviour, so
            // setting it true twice re-fires the trigger; setting false leaves despawnTime as it
            // was.
            if (value == true)
            {
                despawnTime = Time.time + durationBeforeDespawn;
                onCollectableBehaviour.Invoke(this, true);
            }
            canBeCollected = value;
        }
    }

    public Vector3 Position { get { return controlledTransform.Position; } set { controlledTransform.Position = value; } }

    /// <summary>
    ///     When overriden, may the orb move?
    /// </summary>
    protected virtual void Update()
    {
        if (Time.time > despawnTime)
        {
            // Returning skips Travel on the frame the orb goes back to the pool.
            Despawn();
            return;
        }

        Travel();
    }

    private void OnTriggerStay(Collider collider)
    {
        // Runs for any collider on every trigger stay, before the collectable and player checks.
        OnTouch();

        if (CanBeCollected)
        {
            if (PlayerManager.IsPlayer(collider))
            {
                OnPickup();
            }
        }
    }

    protected virtual void OnTouch()
    {
        
    }

    protected void Despawn()
    {
        // Freeing goes through the pool, which calls Free, so onDespawned fires and DoReset runs.
        PoolManager.Free(this);
    }

    public virtual void Allocate()
    {
        DoReset();
    }

    public virtual void Free()
    {
        // Invoked before DoReset, because DoReset clears the subscribers.
        onDespawned.Invoke();
        DoReset();
    }

    protected virtual void OnPickup()
    {
        pickedUp = true;
        CanBeCollected = false;
        // Move disables collection again and restarts t at 0 along a path taken from the player's
        // OrbPaths.
        BezierLine path = PlayerManager.PlayerAppearance.orbPickupPaths.GetPath();
        Move(path, HandlePlayerReached);
        colorInterpolator.SetTarget(1);
        onPickupBehaviour.Invoke(this, true);
    }

    protected virtual void HandlePlayerReached(Orb orb)
    {
        collected = true;
        OnOrbCollected();
        onCollectedBehaviour.Invoke(this, true);
    }

    protected virtual void DoReset()
    {
        // Captured only once, so the prefab's original value survives any later changes to
        // valuePoints.
        if (prefabValuePoints == null)
            prefabValuePoints = valuePoints;

        colorInterpolator.SetT(0);
        CanBeCollected = false;
        pickedUp = false;
        collected = false;
        despawnTime = Mathf.Infinity;
        // Clearing both events keeps callbacks from a previous use of a pooled orb from firing on
        // the next one.
        onDespawned.Clear();
        onReachedDestination.Clear();
    }

    protected abstract void OnOrbCollected();


    protected virtual float Speed
    {
        get { return 1 / duration; }
    }

    /// <summary>
    /// Exact comparison works because Mathf.MoveTowards lands exactly on targetT.
    /// </summary>
    protected bool IsMoving { get { return t != targetT; } }

    public System.Collections.Generic.IEnumerable<IActivationNode> Receivers { get { return onCollectableBehaviour.Receivers.Concat(onPickupBehaviour.Receivers.Concat(onCollectedBehaviour.Receivers)); } }

    protected virtual void Travel()
    {
        if (IsMoving)
        {
            UpdateT();
            MoveTransform();
        }
    }

    protected void UpdateT()
    {
        lastT = t;
        lastPosition = controlledTransform.Position;
        // Example: Speed 10 and deltaTime 0.016 advance t by 0.16 per frame, clamped at targetT.
        t = Mathf.MoveTowards(t, targetT, Time.deltaTime * Speed);
    }

    protected virtual void MoveTransform()
    {
        if (endPathPoint != null)
        {
            var points = path.BezierPoints;
            var end = points[points.Length - 1].CachedTransform;
            // The path's last point is only lowered to endPathPoint, never raised, and the change
            // is made on the shared BezierLine's transform.
            if (end.position.y > endPathPoint.position.y)
            {
                end.position = endPathPoint.position;
            }
        }

        transform.position = GetPosition(t);

        if (t == targetT)
        {
            // reached destination in either direction. 
            onReachedDestination.Invoke(this);
            // Clearing after the invoke makes arrival callbacks one-shot per Move.
            onReachedDestination.Clear();
        }
    }

    protected virtual Vector3 GetPosition(float t)
    {
        // The curve reshapes linear progress before it is used as a distance-normalized position
        // on the path.
        return path.GetDistanceNormalizedPosition(MoveInterpolation.Get(t));
    }

    protected virtual Vector3 GetPosition()
    {
        return Position;
    }

    public override void SetState(IReader reader)
    {
        var bReader = new BooleanReader(reader);
        // Setting true through the property restarts the despawn timer from load time and fires
        // onCollectableBehaviour.
        this.CanBeCollected = bReader.Read();
        prefabValuePoints = bReader.Read() ? (int?)reader.ReadInt32() : null;
    }

    public override void GetState(IWriter writer)
    {
        var bWriter = new BooleanWriter(writer);
        bWriter.Write(CanBeCollected);
        bWriter.Write(prefabValuePoints != null);
        bWriter.Close();
        // The value is written only when its presence bit is set, matching the conditional read in
        // SetState.
        if (prefabValuePoints != null)
            writer.Write(prefabValuePoints.Value);
    }
    
    /// <summary>
    /// Pushes the current collectable, picked-up and collected flags to the receivers of each
    /// trigger collection.
    /// </summary>
    public void Propagate()
    {
        this.onPickupBehaviour.Propagate(this, pickedUp);
        this.onCollectableBehaviour.Propagate(this, CanBeCollected);
        this.onCollectedBehaviour.Propagate(this, collected);
    }
}
