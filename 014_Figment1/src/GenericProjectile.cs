/*
 * Drives a pooled projectile that travels in the horizontal plane and goes back to PoolManager
 * when it hits, outlives lifeTime or, if enabled, leaves the screen. Allocate runs a one-time
 * setup. Fire then stores the direction and deadlines. FixedUpdate moves the rigidbody each
 * physics step, while Update checks the deadlines and plays the fly clip once. Trigger events from
 * the ColliderEvents component are filtered by HandleTriggerEnter and passed to Hit, which damages
 * the player, spawns pooled collision particles and frees the object. GetState and SetState save
 * and restore flight, with timers stored relative to Time.time.
 */
using UnityEngine;
using UnityEngine.Assertions;

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

[RequireComponent(typeof(Rigidbody))]
public sealed class GenericProjectile : ErrorLessStateBehaviour, IPoolable
{
  #region Inspector Variables
  public ParticleSystemCollection particles;
  public bool freeIfOffScreen = true;
  
  [Header("Collisions")]
  public ColliderEvents collider;
  public int damage;
  public LayerMask hitMask;
  public OneShotParticles collisionParticles;
  [Tooltip("Clip to play when the projectile hits anything (and is destroyed)")]
  public ControlledAudioSourceClip onHitClip;
  public bool collideWhenTargetInvulnerable;
  
  [Header("Movement")]
  public float speed;
  public float lifeTime;
  [Tooltip("Delay in seconds for the On Fly Clip to play after spawning")]
  public float onFlyDelay = 0.5f;
  [Tooltip("Clip to play when the projectile spawns")]
  public ControlledAudioSourceClip onSpawnClip;
  [Tooltip("Clip to play when the projectile is flying")]
  public ControlledAudioSourceClip onFlyClip;
  #endregion

  #region Non-Inspector Variables
  private bool isFlying;
  private Vector3 direction;
  private Rigidbody rigidbody;
  private bool isAllocated;
  private Collider[] parentColliders;
  private Renderer biggestRenderer;
  private bool initialized;
  private float endOfLifeTime;
  /// <summary>
  /// Time.time after which Update plays onFlyClip. It is set to infinity once the clip has played
  /// or the projectile is freed, and GetState treats infinity as nothing pending.
  /// </summary>
  private float flyClipStartTime;
  #endregion

  private void Awake()
  {
    this.flyClipStartTime = Mathf.Infinity;
  }

  protected override void Start()
  {
    base.Start();
    
    this.collider.TriggerEnter += this.HandleTriggerEnter;
    
    PoolManager.PreAllocate(this.collisionParticles, 1);
  }

  /// <summary>
  /// Runs its body once per instance. It caches the Rigidbody and picks the child renderer with the
  /// largest squared bounds diagonal; Update tests that renderer for visibility.
  /// </summary>
  private void Initialize()
  {
    if(!this.initialized)
    {
      if(this.rigidbody == null)
      {
        this.rigidbody = this.GetComponent<Rigidbody>();
      }

      Renderer[] childRenderers = this.GetComponentsInChildren<Renderer>();
      
      if(childRenderers.Length > 0)
      {
        this.biggestRenderer = childRenderers[0];
        foreach(Renderer renderer in childRenderers)
        {
          if(renderer.bounds.size.sqrMagnitude > this.biggestRenderer.bounds.size.sqrMagnitude)
          {
            this.biggestRenderer = renderer;
          }
        }
      }

      this.initialized = true;
    }
  }

  public void Allocate()
  {
    this.Initialize();
    
    this.flyClipStartTime = Mathf.Infinity;
    this.isAllocated = true;
  }

  public override IIdentifiableStateType StateBehaviourType
  {
    get
    {
      return IIdentifiableStateType.NoSaveState;
    }
  }

  private void HandleTriggerEnter(object myTrigger, Collider collider)
  {
    // Ignores events while the projectile sits in the pool, trigger colliders, and any collider
    // passed to Fire as a parent collider.
    if(!this.isAllocated) return;
    if(collider.isTrigger) return;
    if(this.parentColliders != null && this.parentColliders.Contains(collider)) return;
    
    if(((1 << collider.gameObject.layer) & this.hitMask) != 0)
    {
      this.Hit(collider);
    }
  }

  private void Hit(Collider collider)
  {
    if(PlayerManager.IsPlayer(collider))
    {
      // Returns early for a player who cannot be hit or is dodging. The projectile is then not
      // freed and keeps flying through.
      if(!PlayerManager.Health.CanBeHit || PlayerManager.State.IsAny(PlayerState.Dodging)) return;

      PlayerManager.Health.Hit(this.damage, DamageType.Slime);
    }
    
    this.onHitClip.SafePlay();

    if(this.collisionParticles != null)
    {
      var particles = PoolManager.Allocate(this.collisionParticles, this.transform.position);
      particles.transform.forward = (collider.transform.position - this.transform.position).normalized;
      particles.Play();
    }

    this.FreeSelf();
  }

  private void FreeSelf()
  {
    PoolManager.Free(this.gameObject);
  }

  public void Free()
  {
    // Guarded by isAllocated, so a second Free does nothing. Clearing both deadlines stops Update
    // from freeing the object or playing the fly clip while it is pooled.
    if(this.isAllocated)
    {
      this.isFlying = false;

      this.endOfLifeTime = Mathf.Infinity;
      this.flyClipStartTime = Mathf.Infinity;
      
      this.particles.Stop();

      this.isAllocated = false;
    }
  }

  public bool Fire()
  {
    return this.Fire(this.transform.forward.xz());
  }

  public bool Fire(Vector2 direction, Collider parentCollider = null)
  {
    return this.Fire(direction, new []{ parentCollider });
  }

  /// <summary>
  /// The 2D direction maps to world x and z, with y kept at zero. It is not normalized, so its
  /// length scales the speed: (3, 4) at speed 2 moves 10 units per second.
  /// </summary>
  public bool Fire(Vector2 direction, Collider[] parentColliders)
  {
    this.parentColliders = parentColliders;
    
    this.direction = new Vector3(direction.x, 0, direction.y);
    
    this.isFlying = true;
    
    this.particles.Play();
    
    this.onSpawnClip.SafePlay();

    this.endOfLifeTime = Time.time + this.lifeTime;
    this.flyClipStartTime = Time.time + this.onFlyDelay;

    return this.isFlying;
  }

  private void FixedUpdate()
  {
    if(this.isFlying)
    {
      // Inside FixedUpdate, Time.deltaTime is the fixed step. At speed 10 with a 0.02 s step, the
      // body moves 0.2 units per step.
      this.rigidbody.MovePosition(this.rigidbody.position + (this.direction * this.speed * Time.deltaTime));
    }
  }
  
  private void Update()
  {
    if(this.isFlying)
    {
      // Off-screen freeing applies only if freeIfOffScreen is set and a renderer was found.
      if(Time.time > this.endOfLifeTime || (this.freeIfOffScreen && this.biggestRenderer != null && !this.biggestRenderer.isVisible))
      {
        this.FreeSelf();
      }
      else if(Time.time > this.flyClipStartTime)
      {
        this.onFlyClip.SafePlay();
        this.flyClipStartTime = Mathf.Infinity;
      }
    }
  }

  public Vector3 Position
  {
    get
    {
      return this.transform.position;
    }
    set
    {
      this.transform.position = value;
    }
  }

  public override void SetState(IReader reader)
  {
    var flags = new BooleanReader(reader);
    
    this.isFlying = flags.Read();
    bool readFlyClipTime = flags.Read();
    
    // A restored projectile counts as allocated and has no parent colliders, so it can hit
    // anything on hitMask.
    this.isAllocated = true;

    this.parentColliders = null;

    if(this.isFlying)
    {
      this.Position = reader.ReadVector3();
      this.direction = reader.ReadVector3();
      this.endOfLifeTime = reader.ReadSingle() + Time.time;
      
      this.Fire(this.direction.xz());
    }

    if(readFlyClipTime)
    {
      this.flyClipStartTime = reader.ReadSingle() + Time.time;
    }
  }

  public override void GetState(IWriter writer)
  {
    // A fly-clip time is written only when one is pending, meaning not infinite. It is saved as
    // the seconds remaining relative to Time.time.
    bool writeFlyClipTime = !float.IsInfinity(this.flyClipStartTime);
    
    var flags = new BooleanWriter(writer);
    
    flags.Write(this.isFlying);
    flags.Write(writeFlyClipTime);
    
    flags.Close();

    if(this.isFlying)
    {
      writer.Write(this.Position);
      writer.Write(this.direction);
      writer.Write(this.endOfLifeTime - Time.time);
    }

    if(writeFlyClipTime)
    {
      writer.Write(this.flyClipStartTime - Time.time);
    }
  }
}
