using System;
using System.Collections.Generic;
using ZaldeLix.State;
using ZaldeLix.Utility;
using LinqExtensions;
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix.Identifiable;

/// <summary>
/// Object that throws bombs that fall to the ground and explode immediately on impact
/// </summary>
public class ThrowBombsPingable : PingableStateBehaviour, IProjectileSender {
	/// <summary>
	/// Whether to implicitly include player as a target.
	/// </summary>
	[Tooltip("Whether to implicitly include player as a target.")]
	public bool includePlayer = true;
	
	/// <summary>Bombs are only thrown if Active is true.</summary>
	[Tooltip("Bombs are only thrown if Active is true.")]
	public bool active;

	/// <summary>Targets to attack.</summary>
	[Tooltip("Targets to attack.")]
	public Transform[] targets;

	/// <summary>
	/// Maximum allowed random offset from target, in meters.
	/// </summary>
	[Tooltip("Maximum allowed random offset from target, in meters.")]
	public float randomnessRadius = 1f;
	
	/// <summary>Which layers to treat as ground layers.</summary>
	[Tooltip("Which layers to treat as ground layers.")]
	public LayerMask groundLayer;
	
	/// <summary>
	/// Targets to call when a bomb has been returned to sender.
	/// </summary>
	[Tooltip("Targets to call when a bomb has been returned to sender.")]
	[FormerlySerializedAs("returnProjectileTriggers")]
	public BehaviourTriggerCollection onReturnedToSender = new BehaviourTriggerCollection("Returned To Sender");

	/// <summary>
	/// Targets to invoke when a bomb is being returned to sender.
	/// </summary>
	[Tooltip("Targets to invoke when a bomb is being returned to sender.")]
	public BehaviourTriggerCollection onReturningToSender = new BehaviourTriggerCollection("Returning To Sender");
	public BehaviourTriggerCollection onBombExplode;
	public BehaviourTriggerCollection onSpawnedObjectDestroyed;
	public BehaviourTriggerCollection onBombCreate;
	
	/// <summary>
	/// List of prefabs used as bomb projectiles.
	/// </summary>
	[Tooltip("List of prefabs used as bomb projectiles.")]
	public GenericBombProjectile[] projectilePrefabs;
	
	/// <summary>
	/// How the list of projectile prefabs is used.
	/// </summary>
	[Tooltip("How the list of projectile prefabs is used.")]
	public SequenceMode projectileMode;
	
	public Transform explodePointChild;
	public Transform bombHoldTransform;
	public float projectionDuration;
	public float throwDelay;
	public bool useRigidbodyOnStart = true;
	
	protected bool wasReturned;
	protected bool wasReturning;
	protected bool hasBombExploded;
	protected bool hasSpawnedObjectBeenDestroyed;
	protected bool hasBombBeenCreated;
	protected Sequence<GenericBombProjectile> projectileSequence;
	
	private GenericBombProjectile loadedProjectile;
	private int? nextBombIndex;

	/// <summary>
	/// Resets every flag and builds the prefab sequence before Start pre-allocates from the pool,
	/// so Propagate and LoadProjectile never see a null sequence.
	/// </summary>
	protected void Awake() {
		hasBombExploded = false;
		hasSpawnedObjectBeenDestroyed = false;
		hasBombBeenCreated = false;
		projectileSequence = new Sequence<GenericBombProjectile>(projectilePrefabs);
		
		wasReturned = false;
		wasReturning = false;
		hasBombExploded = false;
		hasSpawnedObjectBeenDestroyed = false;
		hasBombBeenCreated = false;
	}

	protected override void Start() {
		base.Start();
		
		// Pre-allocate projectiles.
		foreach (GenericBombProjectile projectile in projectilePrefabs) {
			PoolManager.PreAllocate(projectile, 1);
		}
		
		ActivatableManager.RegisterSender(this);
	}

	/// <inheritdoc />
	public override void Propagate() {
		// Pushes the current value of every flag to its receivers, so listeners match the restored
		// or initial state, not just the latest event.
		onReturnedToSender.Propagate(this, wasReturned, 0);
		onReturningToSender.Propagate(this, wasReturning, 0);
		onBombExplode.Propagate(this, hasBombExploded, 0);
		onSpawnedObjectDestroyed.Propagate(this, hasSpawnedObjectBeenDestroyed, 0);
		onBombCreate.Propagate(this, hasBombBeenCreated, 0);
	}

	/// <summary>
	/// Creates and parents the next projectile.
	/// </summary>
	/// <param name="target">Target object to parent the created projectile to.</param>
	public void LoadProjectile(Transform target) {
		// Any bomb already held goes back to the pool first, so reloading never leaves an orphaned
		// projectile parented to the old hold point.
		if (loadedProjectile != null) {
			PoolManager.Free(loadedProjectile);
			loadedProjectile = null;
		}
		
		if (target != null) {
			// A pending index from an Int ping picks one specific prefab once; it is cleared right
			// after, so the next load goes back to the sequence mode.
			GenericBombProjectile prefab = nextBombIndex != null ? 
				projectileSequence.Get(nextBombIndex.Value, projectileMode) :
				projectileSequence.Get(projectileMode);

			nextBombIndex = null;

			loadedProjectile = PoolManager.Allocate(prefab);
			loadedProjectile.transform.parent = target;
			loadedProjectile.transform.localScale = Vector3Utility.one;
			// Half a meter behind the hold transform on its local Z, at unit scale whatever the
			// parent's scale is.
			loadedProjectile.transform.localPosition = new Vector3(0, 0, -0.5f);

			hasBombBeenCreated = true;
			onBombCreate.Invoke(this, hasBombBeenCreated, 0);
		}
	}
	
	/// <summary>
	/// Instantiates a BombProjectile and gives it a target destination.
	/// </summary>
	protected virtual void ThrowProjectile() {
		bool hasValidTarget = false;
		Vector3 destination = default;
		
		// Try to create a valid target up to twenty times.
		for (int i = 0; !hasValidTarget && i < 20; ++i) {
			destination = GetTargetPosition();

			// Check if we have a valid ground target
			if (Physics.Raycast(destination.AddY(1), Vector3Utility.down, 2, groundLayer)) {
				hasValidTarget = true;
			}
		}
		
		if (hasValidTarget) {
		    // A throw with nothing loaded loads from this object's own transform first, so a None
		    // ping works even without a Reset ping.
		    if (loadedProjectile == null) {
			    LoadProjectile(transform);
		    }

		    Vector3 projectilePosition = loadedProjectile.transform.position;
		    // Reparented to the pool before launch so the bomb's flight no longer follows the
		    // thrower's movement.
		    loadedProjectile.transform.parent = PoolManager.Instance.transform;
		    loadedProjectile.Initialize(projectilePosition, destination, this, throwDelay, projectionDuration);
		    loadedProjectile.OnExplode += OnProjectileExplode;

		    if (loadedProjectile is ObjectSpawnerProjectile spawner) {
			    spawner.OnSpawnedObjectDestroyed += OnSpawnedObjectDestroyed;
		    }

		    // Ownership passes to the projectile; clearing the field keeps the next LoadProjectile
		    // from freeing a bomb that is in flight.
		    loadedProjectile = null;
		}
		else {
			this.Warning("No bomb target found for {0}", name);
		}
	}

	private void OnSpawnedObjectDestroyed() {
		hasSpawnedObjectBeenDestroyed = true;
		onSpawnedObjectDestroyed.Invoke(this, hasSpawnedObjectBeenDestroyed, 0);
	}

	private void OnProjectileExplode(Vector3 pos) {
		if (explodePointChild != null) {
			explodePointChild.position = pos;
		}

		hasBombExploded = true;
		onBombExplode.Invoke(this, hasBombExploded, 0f);
	}

	/// <summary>
	/// Gets the target position.
	/// </summary>
	protected Vector3 GetTargetPosition() {
		// Offset is uniform inside a disc of randomnessRadius on the XZ plane; e.g. radius 2 gives
		// at most 2 m horizontal offset and Y is unchanged.
		Vector2 random = UnityEngine.Random.insideUnitCircle * randomnessRadius;
		return GetTarget().position.AddX(random.x).AddZ(random.y);
	}

	/// <summary>
	/// Gets the next target to shoot at.
	/// </summary>
	/// <returns>The next target to shoot.</returns>
	protected Transform GetTarget() {
		// The player, when included, takes the extra slot just past the array, so with 3 targets
		// index 3 means the player.
		int length = targets.Length + (includePlayer ? 1 : 0);

		// With no targets and no player this returns null, and GetTargetPosition would then
		// dereference it.
		if (length < 1) {
			return null;
		}
		
		int random = UnityEngine.Random.Range(0, length);

		if (random == targets.Length) {
			return PlayerManager.Transform;
		}

		return targets[random];
	}
		
	/// <inheritdoc />
	public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
		switch (parameter.parameterType) {
			case PingParameterType.None:
			case PingParameterType.Bool:
			case PingParameterType.Reset:
			case PingParameterType.Int:
				base.Ping(sender, parameter, animationDelay, index);
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	/// <inheritdoc />
	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
		switch (parameter.parameterType) {
			case PingParameterType.None:
				// A None ping throws only while active; Bool sets active, Reset loads a bomb into
				// bombHoldTransform, Int queues the next prefab index.
				if (active) {
					ThrowProjectile();
				}
				break;
			case PingParameterType.Bool:
				active = parameter.boolParameter;
				break;
			case PingParameterType.Reset:
				LoadProjectile(bombHoldTransform);
				break;
			case PingParameterType.Int:
				nextBombIndex = parameter.intParameter;
				break;
			default:
				LogWrongTypeError(parameter);
				break;
		}
	}

	/// <inheritdoc />
	public override void SetState(IReader reader) {
		// Any held bomb is freed before restoring, and none is recreated here even though the
		// loaded flag is read.
		if (loadedProjectile != null) {
			PoolManager.Free(loadedProjectile);
			loadedProjectile = null;
		}
		
		// Read order must match GetState exactly: eight packed booleans, then one sequence index
		// byte, then the pending index only if its flag was set.
		BooleanReader boolReader = new BooleanReader(reader);
		
		active = boolReader.Read();
		wasReturned = boolReader.Read();
		wasReturning = boolReader.Read();
		bool hasPendingIndex = boolReader.Read();
		hasBombExploded = boolReader.Read();
		hasSpawnedObjectBeenDestroyed = boolReader.Read();
		hasBombBeenCreated = boolReader.Read();
		bool hasLoadedProjectile = boolReader.Read();
		
		projectileSequence.Index = reader.ReadByte();
		
		if (hasPendingIndex) {
			nextBombIndex = reader.ReadInt32();
		}
	}

	/// <inheritdoc />
	public override void GetState(IWriter writer) {
		BooleanWriter boolWriter = new BooleanWriter(writer);
		
		boolWriter.Write(active);
		boolWriter.Write(wasReturned);
		boolWriter.Write(wasReturning);
		boolWriter.Write(nextBombIndex != null);
		boolWriter.Write(hasBombExploded);
		boolWriter.Write(hasSpawnedObjectBeenDestroyed);
		boolWriter.Write(hasBombBeenCreated);
		boolWriter.Write(loadedProjectile != null);
		
		boolWriter.Close();
		
		// Stored as a single byte, so a sequence index above 255 would wrap on save.
		writer.WriteByte((byte) projectileSequence.Index);
		
		if (nextBombIndex != null) {
			writer.Write(nextBombIndex.Value);
		}
	}

	/// <inheritdoc />
	public void InvokeReturnedToSender() {
		onReturnedToSender.Invoke(this, true, 0);
		wasReturned = true;
	}

	/// <inheritdoc />
	public void InvokeReturningToSender() {
		onReturningToSender.Invoke(this, true, 0);
		wasReturning = true;
	}

	/// <inheritdoc />
	public override IEnumerable<IActivationNode> Receivers {
		get {
			// Receivers of all five trigger collections, in declaration order.
			return onReturnedToSender.Receivers
				.Concat(onReturningToSender.Receivers
				.Concat(onBombExplode.Receivers
				.Concat(onSpawnedObjectDestroyed.Receivers
				.Concat(onBombCreate.Receivers))));
		}
	}
}
