/*
 * Drives a burrowing enemy that waits hidden until the player nears one of its spawn areas. It
 * then rises, optionally on a music beat, tracks the player, strikes, stays vulnerable for a short
 * time, and then hides or idles again. A private State value is advanced in FixedUpdate, mostly by
 * setting animator triggers. The enter, exit and normalized-time listeners registered in
 * SubscribeEventHandlers then move the state on and switch visibility, colliders, audio and combat
 * registration. A static flag shared by all instances is cleared when one starts targeting, which
 * holds the others in Angry until an attack, an appearance or a restore sets it again. Damage can
 * be spread across linked instances through sharedHP, and the runtime state round-trips through
 * GetState and SetState.
 */
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.Audio;

#pragma warning disable CS0618 // disable warning about deprecated audio controller

public sealed class Ratacle : PingableStateBehaviour, IHarmable, ITriggerable, IOnDestroyedFeedback, IActivationNode, ICombatant
{
	// Anim timing
	private const float ATTACK_SWING_WAIT = .7f;
	/// <summary>
	/// Normalized times in the "Attack" animator state at which listeners fire: rotation stops at
	/// .5, swing audio at .7 and the hit lands at .943, before the ending effects at
	/// attackAnimationNormalizedBeat.
	/// </summary>
	private const float ATTACK_STOP_TARGETING = .5f;
	private const float ATTACK_WAIT = .943f;
	/// <summary>
	/// Normalized time in the "Idle" state at which AnimIdleEnter runs, so the Idle logic starts
	/// partway into the clip rather than on entry.
	/// </summary>
	private const float IDLE_BEHAVIOUR_WAIT = .4f;

	// Visual
	private const float MODEL_HEIGHT = 4;
	/// <summary>
	/// Material float that Update sets to the root's world height while the body is shown.
	/// </summary>
	private const string MAT_CUTOFF_NAME = "_DigCutoffHeight";

	/// <summary>
	/// Optional extra veto used by HasRoom: returning false rejects a candidate spawn position.
	/// Free clears it so a pooled instance does not keep a previous owner's check.
	/// </summary>
	public Func<Ratacle, Vector3, float, bool> externalSpaceCheck;

	#region Members... order matters
	// turning

	public float rotationSpeed = 600;
	/// <summary>
	/// Seconds ahead used with target.PredictPosition when canPredict is set, so the head turns
	/// toward where the player will be.
	/// </summary>
	public float predictionTime = 1.25f;
	public bool canPredict = true;

	[Header("Health")]
	public int maxHealth = 3;

	[Header("Movement")]
	public LayerMask cannotSpawnOn;
	/// <summary>
	/// Distance around an area point within which spawn positions are sampled. It also feeds
	/// ActiveRadius and CombatRadius, can be overridden by SetAreas, and is restored from
	/// orgSpawnRadius in Free.
	/// </summary>
	public float spawnRadius = 8;

	public bool relocateOnFirstSpawn = true;
	public bool relocateOnAppear = true;

	/// <summary>
	/// Range for the random hideDuration chosen each time the Hidden animator state is entered.
	/// </summary>
	public float minHideWaitDuration = 1;
	public float maxHideWaitDuration = 4;

	public bool entranceOnBeat = true;

	[Header("Attacking")]
	public float attackRadius = 6;
	public int attackDamage = 2;
	/// <summary>
	/// Range for the random attackWaitDuration chosen on each Idle entry; the Idle timer must pass
	/// it before the state turns Angry.
	/// </summary>
	public float minAttackWaitDuration = 1;
	public float maxAttackWaitDuration = 3;

	public bool hideAfterAttack = true;
	/// <summary>
	/// When true, Angry skips the attackRadius distance check and only needs the shared beat flag
	/// and an attackable player.
	/// </summary>
	public bool ignoreAttackRadius = true;

	[ReadOnly]
	public bool canDamage;

	[Header("Beat")]
	public DialogueEvent[] beatEvents = new[] { DialogueEvent.TentacleBeat };
	/// <summary>
	/// Seconds added to the next beat time found by WaitForBeat while Targeting, so the Attack
	/// trigger fires this long after the beat.
	/// </summary>
	private float beatSyncOffset = 0.64f;
	private float attackAnimationNormalizedBeat = 1.0f;

	[Header("Hurt")]
	public float weakDuration = 2;
	/// <summary>
	/// Mask exposed through StrikeEffects to say which critical-hit effects this enemy accepts.
	/// </summary>
	public BitStringEnumMask strikeEffects2 = new BitStringEnumMask(typeof(StrikeEffect2));

	/// <summary>
	/// Backing lists for the OnDeath and OnDestroyed events. Both fire from TakeDamage on the
	/// killing hit and are cleared in Free.
	/// </summary>
	private SafeAction<Ratacle> onDeath = new SafeAction<Ratacle>();
	private SafeAction onDestroyed = new SafeAction();
	public BehaviourTriggerCollection onDeathTargets;
	public BehaviourTriggerCollection onAttack;
	public BehaviourTriggerCollection onAttackComplete;

	public Settings setup;

	[ReadOnly]
	public float attackWaitDuration;

	[ReadOnly]
	public float hideDuration;

	[ReadOnly]
	public float attackWaitTimer;

	[ReadOnly]
	public bool vulnerable;

	[ReadOnly]
	public float weakTimer;

	[ReadOnly]
	public float hideTimer;

	[SerializeField]
	private Ratacle.State state;

	private PlayerMovement target;

	private HealthBar healthBar;
	private RatacleGroundEffect groundEffectInstance;

	private AnimatorParameterWrapper<AnimationParameter> animatorParameter;

	[ReadOnly, SerializeField]
	private bool canRotate;

	[ReadOnly, SerializeField]
	private int health;
	private bool initialized;
	private bool hasAppeared;
	private bool shadowActive;

	private float orgSpawnRadius;

	[Header("Entrance")]
	public List<Transform> areas;
	public bool useStartPositionAsArea;
	public bool forceHidden;
	/// <summary>
	/// Linked instances that share one health pool. Each hit received here is also applied to every
	/// living linked instance, MaxHealth scales with the count, and appear/die audio volume is
	/// divided by it.
	/// </summary>
	public Ratacle[] sharedHP;

	/// <summary>
	/// World positions copied from areas. Spawn checks, relocation and gizmos read these cached
	/// values rather than the transforms, and SetState restores them directly.
	/// </summary>
	private List<Vector3> areaPositions = new List<Vector3>();

	/// <summary>
	/// Head collider height captured at initialization; UpdateShadow measures head travel against a
	/// point 2 units below it.
	/// </summary>
	private float headHeightMax;
	/// <summary>
	/// DSP-clock time to wait for, set by WaitForBeat. While it is null, FixedUpdate keeps asking
	/// for a beat each step.
	/// </summary>
	private double? dspWaitUntil;
	private float beatSyncDelay;
	/// <summary>
	/// Static, so it is shared by every instance: Angry clears it when moving to Targeting, which
	/// keeps other Angry instances from targeting until it is set true again.
	/// </summary>
	private static bool beatAttackReady;
	private bool inCombat;
	/// <summary>
	/// Seconds spent waiting without a beat time. WaitForBeat starts it at 0, and IsDoneWaiting
	/// gives up once it passes beatWaitTimeOut.
	/// </summary>
	private float? beatAquisitionTime;
	private float beatWaitTimeOut = 3;
	private bool isDying;
	private bool playerWasHit;
	private bool hasDied;
	private bool hasAttacked;
	private bool hasCompletedAttack;

	/// <summary>
	/// Logical phase read by FixedUpdate and Update. Animator listeners set most transitions, and
	/// they return early once the value is Dead, so late callbacks cannot pull a dying enemy back
	/// into play.
	/// </summary>
	private enum State
	{
		Idle,
		HiddenWaiting,
		Angry,
		Targeting,
		Attacking,
		HasAttacked,
		Hiding,
		Hidden,
		Dead,
		Wounded,
		Appearing,
		WillAppear,
	}

	private enum AnimationParameter
	{
		Spawn,
		Attack,
		Hide,
		Show,
		Dead,
		Idle,
	}
	#endregion


	/// <summary>
	/// Invoked when this ratacle dies.
	/// </summary>
	public event Action<Ratacle> OnDeath
	{
		add
		{
			onDeath.Subscribe(value);
		}
		remove
		{
			onDeath.Unsubscribe(value);
		}
	}


	/// <summary>
	/// Invoked when this component is first destroyed.
	/// </summary>
	public event Action OnDestroyed
	{
		add
		{
			onDestroyed.Subscribe(value);
		}
		remove
		{
			onDestroyed.Unsubscribe(value);
		}
	}


	#region Properties

	public bool InCombat
	{
		get
		{
			return inCombat;
		}
	}


	/// <summary>
	/// Health
	/// </summary>
	public int Health
	{
		get
		{
			return health;
		}

		set
		{
			// Clamped to [0, MaxHealth]. For example, maxHealth 3 with two sharedHP links gives
			// MaxHealth 9, so setting 6 shows a bar at 6/9 ≈ 0.67. The bar is visible only while
			// the renderer is on and health is below full.
			health = Mathf.Clamp(value, 0, MaxHealth);
			healthBar.SetHealth((float)health / (float)MaxHealth, false);
			healthBar.SetVisible(setup.renderer.enabled && health >= 0 && health < MaxHealth, false);
			healthBar.SetChunks(maxHealth);
		}
	}


	/// <summary>
	/// Can this object be hit by player attacks?
	/// </summary>
	public bool IsHarmable
	{
		get
		{
			return vulnerable && !isDying;
		}
	}


	/// <summary>
	/// Bit-flags of critical hit effects this object receives
	/// </summary>
	public BitStringEnumMask StrikeEffects
	{
		get
		{
			return strikeEffects2;
		}
	}


	/// <summary>
	/// Bounding box of this object
	/// </summary>
	public Bounds Bounds
	{
		get
		{
			return setup.headCollider.bounds;
		}
	}


	/// <summary>
	/// IActivationNodes that can receive signals from this node
	/// </summary>
	public override IEnumerable<IActivationNode> Receivers
	{
		get
		{
			// Combines the three trigger collections so activation tools see every node this enemy
			// can signal.
			return LinqExtensions.Enumerable.Concat<IActivationNode>(onDeathTargets.Receivers, LinqExtensions.Enumerable.Concat<IActivationNode>(onAttack.Receivers, onAttackComplete.Receivers));
		}
	}

	public CombatantType CombatantType
	{
		get
		{
			return CombatantType.Tentacle;
		}
	}

	public Transform Transform
	{
		get
		{
			return setup.headCollider.transform;
		}
	}

	public int MaxHealth
	{
		get
		{
			// Scales the per-unit maxHealth by the linked group size: 3 with two linked ratacles
			// gives 3 × 3 = 9. The setter writes the per-unit value.
			return maxHealth * (1 + sharedHP.Length);
		}
		set
		{
			maxHealth = value;
		}
	}
	#endregion


	#region Unity Events


	/// <summary>
	/// Unity Awake event.
	/// </summary>
	private void Awake()
	{
		// Kept so Free can undo a radius override from SetAreas or SetState when the instance
		// returns to the pool.
		orgSpawnRadius = spawnRadius;

		animatorParameter = new AnimatorParameterWrapper<AnimationParameter>(setup.animator);

		hasDied = false;
		hasAttacked = false;
		hasCompletedAttack = false;
	}

	private void Initialize()
	{
		// Runs once per use: Free clears initialized, so Allocate runs this again after pooling.
		// Because Free also clears areas, the start position is not added twice.
		if (!initialized)
		{
			// Resets the static flag shared by all instances, so a fresh ratacle can take the next
			// attack slot.
			beatAttackReady = true;
			if (useStartPositionAsArea)
			{
				areas.Add(transform);
				SetupAreaPositions();
			}

			// Registers the head collider as the hit target. It stays disabled until an attack
			// lands, so player hits only connect during the weak window.
			HarmableManager.Add(this, setup.headCollider);
			target = PlayerManager.Movement;
			healthBar = setup.healthBarCreator.TargetMatcher as HealthBar;
			int multi = 1 + sharedHP.Length;
			Health = MaxHealth * multi;
			setup.animator.DoReset();
			// Starts hidden. SetVisible(false) below turns off the renderer, pushers, colliders
			// and health bar until the Show animation enters.
			state = State.HiddenWaiting;
			headHeightMax = setup.headCollider.transform.position.y;
			if (setup.deathOrbSpawner == null)
			{
				setup.deathOrbSpawner = GetComponent<DeathOrbSpawner>();
			}

			SetVisible(false);

			initialized = true;
		}
	}

	/// <summary>
	/// Unity Start event.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		// Listeners are added before Initialize resets the animator, so state callbacks are in
		// place before the first transition.
		SubscribeEventHandlers();
		Initialize();

		// One instance of each effect is prepared in the pool ahead of time.
		PoolManager.PreAllocate(setup.deathParticles, 1);
		PoolManager.PreAllocate(setup.groundHitEffect, 1);
		PoolManager.PreAllocate(setup.groundEffect, 1);

		ActivatableManager.RegisterSender(this);
	}

	private float ActiveRadius
	{
		get
		{
			return spawnRadius + attackRadius;
		}
	}

	private float CombatRadius
	{
		get
		{
			return ActiveRadius;
		}
	}

	private Vector3 TargetPoint
	{
		get
		{
			return transform.position + transform.forward * MODEL_HEIGHT;
		}
	}

	/// <summary>
	/// Idempotent: registers with CombatManager only on the first call while out of combat, and
	/// DeactivateCombat mirrors this.
	/// </summary>
	private void ActivateCombat()
	{
		if (InCombat)
		{
			return;
		}

		inCombat = true;
		CombatManager.Instance.AddCombatant(this);
	}

	private void DeactivateCombat(CombatExitType exitType)
	{
		if (!InCombat)
		{
			return;
		}

		inCombat = false;
		CombatManager.Instance.RemoveCombatant(this, exitType);
	}

	/// <summary>
	/// Unity Update event.
	/// </summary>
	private void Update()
	{
		UpdateShadow();
		// Only visible states track the root height in the material. Hiding and hidden states
		// leave the last value, so a sinking body is cut at its previous height.
		switch (state)
		{
			case State.Targeting:
			case State.Attacking:
			case State.Wounded:
			case State.Appearing:
			case State.Idle:
			case State.Angry:
			case State.HasAttacked:
				setup.renderer.materials[0].SetFloat(MAT_CUTOFF_NAME, transform.position.y);
				break;
			case State.Hiding:
			case State.Hidden:
			case State.HiddenWaiting:
			case State.Dead:
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Setup areas farther from center 
	/// </summary>
	private void SetupAreaPositions()
	{
		areaPositions.Clear();
		for (int i = 0; i < areas.Count; i++)
		{
			areaPositions.Add(areas[i].position);
		}
	}

	private void UpdateShadow()
	{
		// The shadow factor is 0 when the head sits 2 units below its starting height and 1 when
		// it is level with the root. When shadowActive is false the target is 0, and the value
		// eases toward its target at 15 × deltaTime each frame.
		float headHeight = headHeightMax - 2;
		float shadowT = 0;
		if (shadowActive)
		{
			float myHeight = transform.position.y;
			shadowT = (setup.headCollider.transform.position.y - headHeight) / (myHeight - headHeight);
		}
		if (setup.longShadow != null)
		{
			setup.longShadow.T = Mathf.Lerp(setup.longShadow.T, shadowT, Time.deltaTime * 15);
		}
	}

	/// <summary>
	/// Unity FixedUpdate event.
	/// </summary>
	private void FixedUpdate()
	{
		switch (state)
		{
			case State.Appearing:
				break;
			case State.Attacking:
				{
					// Fallback for an attack animation that never reaches its landing callback:
					// after 5 s in Attacking the Idle trigger fires. AnimAttackLand resets this
					// timer.
					if (Timer(ref stuckAnimationTimer, 5))
					{
						hasAttacked = false;
						SetTrigger(AnimationParameter.Idle);
					}
					break;
				}
			case State.Idle:
				{
					// The attack countdown runs only while the body is shown. Leaving CombatRadius
					// still triggers Hide either way.
					if (setup.renderer.enabled)
					{
						if (Timer(ref attackWaitTimer, attackWaitDuration))
						{
							state = State.Angry;
						}
					}
					if (!CheckRadius(target.Position, CombatRadius))
					{
						SetTrigger(AnimationParameter.Hide);
					}
					break;
				}
			case State.Targeting:
				{
					// Asks for the next beat each step until one is found. After that, the wait
					// lasts until that beat plus beatSyncOffset, or gives up after the timeout in
					// IsDoneWaiting.
					if (dspWaitUntil == null)
					{
						WaitForBeat(beatSyncDelay, beatSyncOffset);
					}

					if (IsDoneWaiting())
					{
						// Releases the shared flag as the attack starts, so another instance can
						// begin targeting.
						beatAttackReady = true;
						SetTrigger(AnimationParameter.Attack);
					}
					else if (!CheckRadius(target.Position, CombatRadius))
					{
						SetTrigger(AnimationParameter.Hide);
					}

					break;
				}
			case State.Angry:
				{
					// Nothing happens while the player cannot be hit, so the enemy stays Angry
					// without hiding.
					if (PlayerManager.Health.CanBeHit)
					{
						// Takes the static slot. Any other instance reaching this check before it
						// is released stays Angry.
						if (PlayerManager.CanBeAttacked && beatAttackReady && (ignoreAttackRadius || CheckRadius(target.Position, attackRadius)))
						{
							beatAttackReady = false;
							state = State.Targeting;
							break;
						}
						if (!CheckRadius(target.Position, CombatRadius))
						{
							SetTrigger(AnimationParameter.Hide);
						}
					}
					break;
				}
			case State.HasAttacked:
				if (Timer(ref weakTimer, weakDuration))
				{
					OnWeakDone();
				}
				break;
			case State.Hidden:
				if (Timer(ref hideTimer, hideDuration))
				{
					state = State.HiddenWaiting;
				}
				break;
			case State.HiddenWaiting:
				// Becomes WillAppear as soon as the player is within ActiveRadius (8 + 6 = 14 by
				// default) of any area. With forceHidden set, or with no area in range, it leaves
				// combat as an escape; this is a no-op when not in combat.
				bool anyCanSpawn = false;
				if (!forceHidden)
				{
					for (int i = 0; i < areaPositions.Count; i++)
					{
						if (CheckRadius(areaPositions[i], target.Position, ActiveRadius))
						{
							anyCanSpawn = true;
							state = State.WillAppear;
							break;
						}
					}
				}

				if (!anyCanSpawn)
				{
					DeactivateCombat(CombatExitType.Escape);
				}

				break;

			case State.WillAppear:
				{
					// Appears at once outside of combat or when beat entrances are off; otherwise
					// it waits for the next beat with no delay or offset.
					if (!CombatManager.InCombat || !entranceOnBeat)
					{
						OnWithinRange();
					}
					else
					{
						if (dspWaitUntil == null)
						{
							WaitForBeat(0, 0);
						}

						if (IsDoneWaiting())
						{
							OnWithinRange();
						}
					}
					break;
				}
		}
		HandleRotation();
	}

	private void WaitForBeat(float minimumDelay, float offset)
	{
		// Searches from now plus the larger of the minimum delay and the negated offset. While
		// Targeting, with beatSyncDelay at its default 0 and offset 0.64, that is max(0, -0.64) =
		// 0, so the next beat from now is used and the wait ends 0.64 s after it.
		float dspTime = (float)(DeprecatedAudioManager.DspTime + Mathf.Max(minimumDelay, -offset));

		double? time;
		time = null;

		// Tries each configured beat event in order and uses the first one that returns a time.
		for (int i = 0; i < beatEvents.Length; i++)
		{
			time = DialogueManager.Instance.GetNextEventTime(beatEvents[i], dspTime);
			if (time != null)
			{
				break;
			}

		}

		// Starts the timeout count on the first call only; repeated lookups while no beat is found
		// keep the running total.
		beatAquisitionTime = beatAquisitionTime ?? 0;
		if (time != null)
		{
			dspWaitUntil = time.Value + offset;
		}

	}

	private bool IsDoneWaiting()
	{
		// Adding to a null value leaves it null, so the timeout only counts after WaitForBeat has
		// run.
		beatAquisitionTime += Time.deltaTime;
		if (dspWaitUntil != null)
		{
			// Finishes once the DSP clock passes the target. Both fields are cleared so the next
			// wait does a fresh lookup.
			if (DeprecatedAudioManager.DspTime > dspWaitUntil.Value)
			{
				dspWaitUntil = null;
				beatAquisitionTime = null;
				return true;
			}
			return false;
		}

		//failed to get a time from the conductor..
		if (beatAquisitionTime > beatWaitTimeOut)
		{
			beatAquisitionTime = null;
			return true;
		}

		return false;
	}

	#endregion

	#region Private Methods

	private void HandleTargetPointer()
	{
		if (setup.attackTarget == null)
		{
			return;
		}

		Transform targetTrans = setup.attackTarget.transform;

		// Eases the attack marker toward the point 4 units ahead of the root, covering about 10 ×
		// deltaTime of the remaining distance each call.
		targetTrans.position = Vector3.Lerp(targetTrans.position, TargetPoint, Time.deltaTime * 10.0f);
	}

	private void SetTargetPointerActive(bool active)
	{
		if (setup.attackTarget != null)
		{
			setup.attackTarget.SetTarget(active ? 1 : 0);
		}
	}

	/// <summary>
	/// Handle updating the rotation to face target, if possible
	/// </summary>
	private void HandleRotation()
	{
		if (!canRotate)
		{
			return;
		}

		HandleTargetPointer();

		ControlledTransform controlledTransform = setup.controlledTransform;

		// Only yaw is replaced; the current pitch and roll are kept. The turn is capped at
		// rotationSpeed × deltaTime degrees, so 600 with a 0.02 s step gives 12° per step.
		Vector3 newRot = controlledTransform.Rotation.eulerAngles;

		Vector3 towardsTarget = ((canPredict ? target.PredictPosition(predictionTime) : target.Position) - CachedTransform.position).normalized;
		Quaternion look = Quaternion.LookRotation(towardsTarget, Vector3Utility.up);
		float y = look.eulerAngles.y;

		look = Quaternion.Euler(new Vector3(newRot.x, y, newRot.z));
		controlledTransform.Rotation = Quaternion.RotateTowards(controlledTransform.Rotation, look, rotationSpeed * Time.deltaTime);
	}

	/// <summary>
	/// Handle when the player gets within a range of this object
	/// </summary>
	private void OnWithinRange()
	{
		// The first appearance moves only when relocateOnFirstSpawn is set; later appearances move
		// whenever relocateOnAppear is set.
		if (relocateOnAppear && (relocateOnFirstSpawn || hasAppeared))
		{
			Relocate();
		}

		state = State.Appearing;
		SetTrigger(AnimationParameter.Show);
	}

	/// <summary>
	/// Handle a change in visible state of this component
	/// </summary>
	/// <param name="visible">The state the object should be in</param>
	private void SetVisible(bool visible)
	{
		setup.renderer.enabled = visible;
		setup.pusher.active = visible;
		setup.pusher.gameObject.SetActive(visible);
		setup.baseCollider.enabled = visible;
		healthBar.SetVisible(visible, true);

		// Hiding also disables the head collider, but showing does not enable it. Only
		// AnimAttackLand does, which limits head hits to after an attack lands.
		if (!visible)
		{
			setup.headCollider.enabled = false;
		}
	}

	/// <summary>
	/// Handle the animation sequence to set this object's vulnerable
	/// </summary>
	private void OnWeakDone()
	{
		SetTrigger(hideAfterAttack ? AnimationParameter.Hide : AnimationParameter.Idle);
		// Closes the weak window. ReceiveDamage ignores hits from here until the next landing.
		vulnerable = false;
	}

	/// <summary>
	/// Set an animation parameter
	/// </summary>
	/// <param name="param">The parameter to be set</param>
	private void SetTrigger(Ratacle.AnimationParameter param)
	{
		animatorParameter.SetTrigger((int)param);
	}

	/// <summary>
	/// Helper method for tracking time
	/// </summary>
	/// <param name="time">The running timer (in seconds)</param>
	/// <param name="duration">The ending timer duration (in seconds)</param>
	/// <returns>Returns true when the timer has reached its duration</returns>
	private bool Timer(ref float timer, float duration)
	{
		// Counts nothing while the game is paused. When the total goes strictly past the duration
		// it resets to 0 and drops any overshoot: with duration 2, 1.99 + 0.02 = 2.01 returns true
		// and restarts from 0.
		if (TimeManager.IsPaused)
			return false;

		timer += Time.deltaTime;

		if (timer > duration)
		{
			timer = 0;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Trigger the attack animation
	/// </summary>
	private void AttackTarget(Transform obj)
	{
		animatorParameter.SetTrigger((int)AnimationParameter.Attack);
	}

	/// <summary>
	/// Relocate to a valid area in the available area list
	/// </summary>
	private void Relocate()
	{
		for (int i = 0; i < areaPositions.Count; i++)
		{
			// Try to spawn at target first...
			if (CheckRadius(areaPositions[i], target.Position, spawnRadius))
			{
				Vector3? pos = GetValidPosition(areaPositions[i]);
				if (pos != null)
				{
					SetPosition(pos.Value);
					return;
				}
			}
		}

		for (int i = 0; i < areaPositions.Count; i++)
		{
			if (CheckRadius(areaPositions[i], target.Position, ActiveRadius))
			{
				Vector3? pos = GetValidPosition(areaPositions[i]);
				if (pos != null)
				{
					SetPosition(pos.Value);
					return;
				}
			}
		}

		// Can't find anywhere to spawn
		BedLog.Log(this, "Ratacle couldn't find a good place D:");
	}

	private void SetPosition(Vector3 position)
	{
		setup.controlledTransform.Position = position;
		// ... Fix a bug when model root is adjusted
		if (setup.modelRoot != null)
		{
			// Zeroes the model root's local offset so the visible model lines up with the moved
			// transform.
			setup.modelRoot.localPosition = Vector3Utility.zero;
		}
	}

	private Vector3? GetValidPosition(Vector3 origin, bool force = false)
	{
		Vector3? spawnOn = Vector3Utility.zero;
		float radiusSqrd = spawnRadius * spawnRadius;
		float offset = .30f;

		// Randomize valid spawning area
		for (int i = 0; i < 6; i++)
		{
			Vector2 randomPos = Vector3Utility.zero;
			Vector3 targetPos = target.Position;

			Vector3 originToTarget = targetPos - origin;
			if (originToTarget.sqrMagnitude > radiusSqrd)
			{
				originToTarget.y = 0;
				randomPos = RandomUtility.InsideRing(0, offset);
				targetPos = origin + originToTarget.normalized * (spawnRadius - offset);
			}
			else
			{
				randomPos = RandomUtility.InsideRing(PlayerManager.SkinWidth, spawnRadius / (3f - i / 2f));
			}

			targetPos += new Vector3(randomPos.x, 0, randomPos.y);

			spawnOn = NavMeshUtility.GetClosestPosition(targetPos);
			if (HasRoom(spawnOn.Value, setup.baseCollider.radius))
			{
				return spawnOn;
			}
		}

		// Returns null after six failures unless force is set, in which case the last sampled
		// point is returned.
		if (!force)
		{
			return null;
		}

		return spawnOn;
	}

	private bool HasRoom(Vector3 pos, float radius)
	{
		// Check external checks
		if (externalSpaceCheck != null && !externalSpaceCheck(this, pos, radius))
		{
			return false;
		}

		// Rejects the spot if a sphere of the base collider's radius overlaps anything on the
		// cannotSpawnOn layers; trigger colliders are ignored.
		return !Physics.CheckSphere(pos, radius, cannotSpawnOn, QueryTriggerInteraction.Ignore);
	}

	private bool CheckRadius(Vector3 origin, Vector3 target, float radius)
	{
		float radiusSqrd = radius * radius;
		// Strict comparison of squared distances: with radius 6 (36), a point exactly 6 units away
		// does not count as inside.
		if ((target - origin).sqrMagnitude < radiusSqrd)
		{
			return true;
		}
		return false;
	}

	private bool CheckRadius(Vector3 target, float radius)
	{
		return CheckRadius(transform.position, target, radius);
	}

	private void PlayAudioByRatacleAmount(ControlledAudioSourceClip clip)
	{
		// Divides the volume by the number of linked instances, so with two links each plays at
		// 0.5 instead of at full volume.
		if (sharedHP.Length != 0)
		{
			clip.SafeSetVolumeAndPlay(1 / (float)(sharedHP.Length));
			return;
		}
		clip.SafePlay();

	}
	#endregion

	#region Event Handlers
	private void SubscribeEventHandlers()
	{
		setup.animator.AddStateNormalizedTimeListener("Idle", IDLE_BEHAVIOUR_WAIT, AnimIdleEnter);
		setup.animator.AddStateExitListener("Idle", AnimIdleExit);

		setup.animator.AddStateEnterListener("Attack", AnimAttackEnter);

		setup.animator.AddStateNormalizedTimeListener("Attack", ATTACK_WAIT, AnimAttackLand);
		// Listeners on the same state fire by normalized time: stop turning at .5, swing at .7,
		// land at .943 and end effects at 1.0.
		setup.animator.AddStateNormalizedTimeListener("Attack", attackAnimationNormalizedBeat, AnimAttackEnding);
		setup.animator.AddStateNormalizedTimeListener("Attack", ATTACK_STOP_TARGETING, AnimAttackHalfWay);
		setup.animator.AddStateNormalizedTimeListener("Attack", ATTACK_SWING_WAIT, AnimAttackSwing);

		setup.animator.AddStateExitListener("Attack", AnimAttackExit);

		setup.animator.AddStateEnterListener("Hide", AnimHideEnter);

		setup.animator.AddStateEnterListener("Hidden", AnimHiddenEnter);

		setup.animator.AddStateEnterListener("Show", AnimShowEnter);

		setup.animator.AddStateEnterListener("Death", AnimDeathEnter);
		setup.animator.AddStateNormalizedTimeListener("Death", 1.0f, AnimDeathComplete);

		setup.animator.AddStateEnterListener("Weak", AnimWeakEnter);
		setup.animator.AddStateExitListener("Weak", AnimWeakExit);
	}

    /// <summary>
    /// Starts a new attack countdown with a random wait and turns tracking back on. Being in Idle
    /// lets FixedUpdate begin counting toward Angry.
    /// </summary>
    private void AnimIdleEnter(string stateName, float normalizedTime)
    {
		if(state == State.Dead)
        {
			return;
        }
		setup.idleAudio.SafePlay();
		shadowActive = false;
		attackWaitTimer = 0;
		attackWaitDuration = UnityEngine.Random.Range(minAttackWaitDuration, maxAttackWaitDuration);
		state = State.Idle;
		canRotate = true;
		SetTargetPointerActive(false);
	}
	private void AnimAttackSwing(string stateName, float normalizedTime)
	{
		setup.swingAudio.SafePlay();
	}
	private void AnimDeathEnter()
	{
		setup.idleAudio.SafeStop();
		shadowActive = false;
	}
	private void AnimWeakEnter()
	{
		setup.stuckAudio.SafePlay();
	}
	private void AnimWeakExit()
	{
		setup.stuckAudio.SafeStop();
	}
	private void AnimAttackEnding(string stateName, float normalizedTime)
	{
		if (setup.hitParticles != null)
		{
			setup.hitParticles.SafePlay();
		}

		if (setup.groundHitEffect != null)
		{
			Vector3 pos = setup.groundHitEffectPoint.position;
			// The ground hit effect is placed just above the root height, 0.01 up, so it sits on
			// the ground under the strike point.
			pos.y = transform.position.y + 0.01f;
			PoolManager.Allocate(setup.groundHitEffect, pos).Hide();
		}

		setup.hitMusicAudio.SafePlay();
		setup.hitPusher.Active = false;
		// playerWasHit is set by TriggerEnter during the swing and chooses between the player-hit
		// and ground-hit sounds. It and canDamage are cleared here, so each attack can deal damage
		// at most once.
		if (playerWasHit)
		{
			setup.hitPlayerAudio.SafePlay();
		}
		else
		{
			setup.hitGroundAudio.SafePlay();
		}
		playerWasHit = false;
		canDamage = false;
	}
	private void AnimAttackHalfWay(string stateName, float normalizedTime)
	{
		canRotate = false;
	}
	private void AnimShowEnter()
	{
		if(state == State.Dead)
        {
			return;
        }
		if (setup.groundEffect != null)
		{
			groundEffectInstance = PoolManager.Allocate(setup.groundEffect, setup.groundEffectPoint.position);
		}

		// Appearing releases the shared attack slot, makes the body visible, marks the first
		// appearance for relocation rules and joins combat.
		beatAttackReady = true;
		SetVisible(true);
		hasAppeared = true;

		setup.appearParticles.SafePlay(false);

		ActivateCombat();

		PlayAudioByRatacleAmount(setup.appearAudio);
	}
	private void AnimDeathComplete(string stateName, float normalizedTime)
	{
		// Particles, ground-effect cleanup and orb spawning happen only on a real death. Hiding,
		// leaving combat as a victory and the audio stop run on every completion of the Death
		// state.
		if (isDying)
		{
			if (setup.deathParticles != null)
			{
				OneShotParticles op = PoolManager.Allocate(setup.deathParticles);
				op.Position = transform.position;
				op.Play();
			}

			if (groundEffectInstance != null)
			{
				groundEffectInstance.Hide();
				groundEffectInstance = null;
			}

			// Optional
			if (setup.deathOrbSpawner != null)
			{
				setup.deathOrbSpawner.SpawnOrb(transform.position);
			}
		}
		setup.idleAudio.SafeStop();
		isDying = false;
		healthBar.SetVisible(false, false);
		SetVisible(false);
		DeactivateCombat(CombatExitType.Victory);
	}
	private void AnimHiddenEnter()
	{
		if(state == State.Dead)
        {
			return;
        }
		// Picks how long to stay hidden. FixedUpdate counts hideTimer against it before returning
		// to HiddenWaiting.
		hideDuration = UnityEngine.Random.Range(minHideWaitDuration, maxHideWaitDuration);
		setup.idleAudio.SafeStop();
		state = State.Hidden;
		SetVisible(false);
	}
	private void AnimIdleExit()
	{
		canRotate = false;
	}
	private void AnimAttackEnter()
	{
		if (state == State.Dead)
		{
			return;
		}
		shadowActive = true;

		// Damage is possible from here until the hit lands or the attack ends. onAttack is sent
		// with hasAttacked set, and Propagate re-sends the same value later.
		state = State.Attacking;
		canDamage = true;
		setup.targettingAudio.SafePlay();
		setup.idleAudio.SafeStop();

		SetTargetPointerActive(true);
		hasCompletedAttack = false;
		hasAttacked = true;
		onAttack.Invoke(this, hasAttacked);
	}

	/// <summary>
	/// Counts time spent in Attacking; FixedUpdate uses it as a 5 s fallback and AnimAttackLand
	/// clears it.
	/// </summary>
	float stuckAnimationTimer = 0f;
	private void AnimAttackLand(string sender, float time)
	{
		// Cleared before the Dead check so the fallback timer restarts even after death.
		stuckAnimationTimer = 0f;
		if (state == State.Dead)
		{
			return;
		}

		foreach (Collider collider in setup.damageColliders)
		{
			collider.enabled = true;
		}

		// Opens the weak window: ReceiveDamage now accepts hits, the head collider becomes
		// hittable, and FixedUpdate counts weakTimer toward weakDuration.
		vulnerable = true;
		state = State.HasAttacked;
		weakTimer = 0;

		setup.headCollider.enabled = true;

		SetTargetPointerActive(false);
		hasAttacked = false;
		hasCompletedAttack = true;
		onAttackComplete.Invoke(this, hasCompletedAttack);
	}

	private void AnimAttackExit()
	{
		// Leaving the Attack state always frees the shared slot and turns off the damage colliders
		// and canDamage, even if the attack was cut short.
		beatAttackReady = true;
		foreach (Collider collider in setup.damageColliders)
		{
			collider.enabled = false;
		}
		canDamage = false;
	}
	private void AnimHideEnter()
	{
		if (state == State.Dead)
		{
			return;
		}
		// A wounded enemy hides without the hide sound. Ground-effect cleanup still happens.
		if (hasAppeared && state != State.Wounded)
		{
			setup.hideAudio.SafePlay();
		}

		shadowActive = false;
		state = State.Hiding;

		if (groundEffectInstance != null)
		{
			groundEffectInstance.Hide();
			groundEffectInstance = null;
		}
	}
	#endregion
	private void DrawCircle(Vector3 pos, float radius)
	{
		Vector3 up = Vector3Utility.up * 2f;
		GizmosUtility.DrawCircle(pos + up, radius, QuaternionUtility.identity);
	}

	#region Gizmos

	private void OnValidate()
	{
		if (spawnRadius < 0)
		{
			spawnRadius = 0;
		}

	}

	/// <summary>
	/// Unity OnDrawGizmos event.
	/// </summary>
	private void OnDrawGizmos()
	{
		Color yellow = Color.yellow;
		// A dimmer, more transparent yellow for gizmos while hiding or waiting; in play mode both
		// shades are brightened by ×5.
		Color obscuredYellow = yellow - new Color(0, .2f, 0, .55f);
		Color previousColor = Gizmos.color;
		bool activeState = state != State.Hiding && state != State.HiddenWaiting;
		Gizmos.color = activeState ? yellow : obscuredYellow;
		if (Application.isPlaying)
		{
			Gizmos.color *= 5;
			for (int i = 0; i < areaPositions.Count; i++)
			{
				DrawCircle(areaPositions[i], ActiveRadius);
			}
			if (activeState)
			{
				Gizmos.color = Color.red;
				DrawCircle(transform.position, attackRadius);
				GizmosUtility.DrawPositionMark(TargetPoint);
			}
		}
		else
		{
			if (useStartPositionAsArea)
			{
				DrawCircle(transform.position, spawnRadius);
				DrawCircle(transform.position, ActiveRadius);
			}

			for (int i = 0; i < areas.Count; i++)
			{
				DrawCircle(transform.position, spawnRadius);
				DrawCircle(areas[i].position, ActiveRadius);
			}
		}

		Gizmos.color = previousColor;
	}
	#endregion

	#region IHarmable

	/// <summary>
	/// Receive damage from an external source
	/// </summary>
	/// <param name="amount">The amount of damage</param>
	/// <param name="source">The source that send the damage</param>
	/// <returns>False if the damage did not have an affect on this object</returns>
	public bool ReceiveDamage(int amount, Component source, DamageType damageType)
	{
		if (vulnerable)
		{

			// Linked instances take the same damage with forceStay, so they keep their current
			// state and are not sent to Wounded. This instance then takes it normally; it is
			// Wounded and then hides or idles unless the hit is fatal.
			foreach (Ratacle tent in sharedHP)
			{
				if (tent != null && !tent.isDying)
				{
					tent.TakeDamage(amount, true);
				}
			}
			TakeDamage(amount, false);

			EnemyHitManager.RegisterHit(new EnemyHitManager.EnemyHit(this, amount, isDying, damageType));
			return true;
		}
		return false;
	}

	public void SetAreas(List<Transform> areas, float? overrideRadius = null)
	{
		// Appends to the existing areas instead of replacing them, then rebuilds the cached
		// positions and optionally overrides spawnRadius.
		this.areas.AddRange(areas);
		SetupAreaPositions();
		spawnRadius = overrideRadius.HasValue ? overrideRadius.Value : spawnRadius;

		//try to spawn somewhere instantly, if possible
		int count = 6;
		for (int i = 0; i < count; i++)
		{
			// Draws from the passed list, not the merged field. It makes six tries, each a point
			// in a disc of spawnRadius around a random area, snapped to the navmesh. If all fail,
			// the position stays as it was.
			int areaIndex = UnityEngine.Random.Range(0, areas.Count);
			Vector2 randomPos = UnityEngine.Random.insideUnitCircle * spawnRadius;
			Vector3 position = new Vector3(randomPos.x, 0, randomPos.y);
			position += areas[areaIndex].position;
			position = NavMeshUtility.GetClosestPosition(position);

			if (HasRoom(position, setup.baseCollider.radius))
			{
				SetPosition(position);
				return;
			}

		}

	}

	#endregion

	#region ITriggerable

	/// <summary>
	/// Called when something has entered the trigger
	/// </summary>
	/// <param name="collider"></param>
	/// <param name="trigger"></param>
	public void TriggerEnter(Collider collider, GameObject trigger)
	{
		// Only the first player contact while canDamage is set does damage; it then turns on the
		// hit pusher and records the hit for AnimAttackEnding's audio choice.
		if (canDamage && PlayerManager.IsPlayer(collider))
		{
			PlayerManager.Health.Hit(attackDamage, DamageType.PlayerSword, false);
			canDamage = false;
			setup.hitPusher.Active = true;
			playerWasHit = true;
		}
	}

	/// <summary>
	/// Called when something has exited the trigger
	/// </summary>
	/// <param name="collider"></param>
	/// <param name="trigger"></param>
	public void TriggerExit(Collider collider, GameObject trigger)
	{
	}
	#endregion

	/// <summary>
	/// Apply regular damage to a ratacle
	/// </summary>
	/// <param name="damage">Damage amount</param>
	public void TakeDamage(int damage, bool forceStay = false)
	{
		setup.hurtAudio.SafePlay();
		Health -= damage;
		// A normal hit sends the enemy to Wounded and clears a pending Show trigger. Linked hits
		// (forceStay) skip this, which is why only they can still be in a hidden state below.
		if (!forceStay)
		{
			state = State.Wounded;
			animatorParameter.ResetTrigger((int)AnimationParameter.Show);
		}

		if (Health <= 0 && !isDying)
		{
			// A hidden linked ratacle killed through shared damage is first made to appear,
			// sending the Show trigger and possibly relocating, so its death animation can be
			// seen.
			if (state == State.HiddenWaiting || state == State.Hidden || state == State.WillAppear)
			{
				OnWithinRange();
			}
			// isDying stops a second death from running and makes IsHarmable false. The death
			// events fire before death audio, with volume split across linked instances.
			isDying = true;
			SetTrigger(AnimationParameter.Dead);
			state = State.Dead;
			onDeath.Invoke(this);
			onDestroyed.Invoke();
			hasDied = true;
			SetTargetPointerActive(false);
			onDeathTargets.Invoke(this, hasDied);
			PlayAudioByRatacleAmount(setup.dieAudio);
		}
		else if (!forceStay)
		{
			// A surviving normal hit ends the weak window right away.
			OnWeakDone();
		}
	}

	#region IPoolObject...

	/// <summary>
	/// Allocate this object from the pool
	/// </summary>
	public void Allocate()
	{
		Initialize();
	}

	/// <summary>
	/// Free this object back to the object pool
	/// </summary>
	public void Free()
	{
		// Clears per-use settings and listeners so the next Allocate starts fresh: initialized
		// false makes Initialize run again, and spawnRadius returns to its Awake value.
		setup.hitPusher.Active = false;
		hasAppeared = false;
		spawnRadius = orgSpawnRadius;
		externalSpaceCheck = null;
		areas.Clear();
		onDeath.Clear();
		onDestroyed.Clear();
		initialized = false;
		if (setup.deathOrbSpawner != null)
		{
			setup.deathOrbSpawner.Reset();
		}
	}
	#endregion

	#region Other Stuff

	override public void Propagate()
	{
		// Re-sends the last values of the three flags to their receivers.
		onDeathTargets.Propagate(this, hasDied);
		onAttack.Propagate(this, hasAttacked);
		onAttackComplete.Propagate(this, hasCompletedAttack);
	}

	override public void SetState(IReader reader)
	{
		// Restoring drops any pending beat wait and frees the shared attack slot before reading.
		// Reads must follow exactly the order GetState writes: the state, twelve packed flags,
		// then the optional beat time and ground effect selected by those flags, the transform,
		// the animator, the numbers and the areas.
		beatAttackReady = true;
		dspWaitUntil = null;
		state = (Ratacle.State)reader.ReadInt32();

		BooleanReader boolReader = new BooleanReader(reader);

		canDamage = boolReader.Read();
		vulnerable = boolReader.Read();
		SetVisible(boolReader.Read());
		inCombat = boolReader.Read();
		bool hasWaitForBeat = boolReader.Read();
		bool hasGroundEffect = boolReader.Read();
		isDying = boolReader.Read();
		forceHidden = boolReader.Read();
		hasDied = boolReader.Read();
		hasAttacked = boolReader.Read();
		hasCompletedAttack = boolReader.Read();
		shadowActive = boolReader.Read();

		// Combat registration is set from the saved flag rather than kept from before the restore.
		if (inCombat)
		{
			CombatManager.Instance.AddCombatant(this);
		}
		else
		{
			CombatManager.Instance.RemoveCombatant(this);
		}

		if (hasWaitForBeat)
		{
			dspWaitUntil = reader.ReadSingle();
		}

		// Any live ground effect is returned to the pool first, so the restore leaves at most one.
		if (groundEffectInstance != null)
		{
			PoolManager.Free(groundEffectInstance);
			groundEffectInstance = null;
		}

		if (hasGroundEffect)
		{
			groundEffectInstance = PoolManager.Allocate(setup.groundEffect, setup.groundEffectPoint.position);
			groundEffectInstance.SetState(reader);
		}

		setup.controlledTransform.SetState(reader);
		setup.hitPusher.Active = false;

		// The animator is reset before the saved animator state is applied.
		setup.animator.DoReset();
		setup.animator.SetState(reader);

		// Goes through the Health setter, so the value is clamped and the health bar is refreshed.
		Health = reader.ReadInt32();
		spawnRadius = reader.ReadSingle();
		attackWaitTimer = reader.ReadSingle();
		weakTimer = reader.ReadSingle();
		hideTimer = reader.ReadSingle();
		hideDuration = reader.ReadSingle();
		attackWaitDuration = reader.ReadSingle();

		int c = reader.ReadInt32();
		areaPositions.Clear();
		for (int i = 0; i < c; i++)
		{
			areaPositions.Add(reader.ReadVector3());
		}

		if (setup.deathOrbSpawner != null)
		{
			setup.deathOrbSpawner.SetState(reader);
		}

		// The attack marker is set back to 0 after a restore.
		if (setup.attackTarget != null)
		{
			setup.attackTarget.SetT(0);
		}
	}

	override public void GetState(IWriter writer)
	{
		writer.Write((int)state);

		using (BooleanWriter boolWriter = new BooleanWriter(writer))
		{
			boolWriter.Write(canDamage);
			boolWriter.Write(vulnerable);
			boolWriter.Write(setup.renderer.enabled);
			boolWriter.Write(InCombat);
			// These flags decide whether the beat time and ground-effect state follow, and
			// SetState reads them to know what to expect. The beat time is written as a float.
			boolWriter.Write(dspWaitUntil != null);
			boolWriter.Write(groundEffectInstance != null);
			boolWriter.Write(isDying);
			boolWriter.Write(forceHidden);
			boolWriter.Write(hasDied);
			boolWriter.Write(hasAttacked);
			boolWriter.Write(hasCompletedAttack);
			boolWriter.Write(shadowActive);
		}

		if (dspWaitUntil != null)
		{
			writer.Write((float)dspWaitUntil);
		}

		if (groundEffectInstance != null)
		{
			groundEffectInstance.GetState(writer);
		}
		setup.controlledTransform.GetState(writer);

		setup.animator.GetState(writer);

		writer.Write(Health);
		writer.Write(spawnRadius);
		writer.Write(attackWaitTimer);
		writer.Write(weakTimer);
		writer.Write(hideTimer);
		writer.Write(hideDuration);
		writer.Write(attackWaitDuration);
		writer.Write(areaPositions.Count);
		for (int i = 0; i < areaPositions.Count; i++)
		{
			writer.Write(areaPositions[i]);
		}
		if (setup.deathOrbSpawner != null)
		{
			setup.deathOrbSpawner.GetState(writer);
		}
	}

	override public void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
	{
		// Only Bool pings are passed to the base class; other types are logged as errors.
		if (parameter.parameterType == PingParameterType.Bool)
		{
			base.Ping(sender, parameter, animationDelay, index);
		}
		else
		{
			LogWrongTypeError(parameter);
		}
	}

	override public void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if (parameter.parameterType == PingParameterType.Bool)
		{
			bool value = parameter.boolParameter;
			// True forces hiding: the Hide trigger is sent unless it is already hidden or waiting,
			// and HiddenWaiting will not spawn. False only clears the flag, so spawning can resume
			// on the next range check.
			if (value && state != State.HiddenWaiting && state != State.Hidden)
			{
				SetTrigger(AnimationParameter.Hide);
			}
			forceHidden = value;
		}
		else
		{
			LogWrongTypeError(parameter);
		}
	}
	#endregion

	/// <summary>
	/// Container for Ratacle configuration
	/// </summary>
	[Serializable]
	public class Settings
	{
		/// <summary>
		/// Scene references read throughout the class. Some are checked for null before use, but
		/// most are used directly.
		/// </summary>
		[Header("Basic")]
		public ControlledAnimator animator;
		public ControlledTransform controlledTransform;
		public Renderer renderer;
		public Collider headCollider;
		public SphereCollider baseCollider;
		public PushSphere pusher;
		public PushField hitPusher;
		public TargetMatcherCreator healthBarCreator;
		public Collider[] damageColliders;
		public DeathOrbSpawner deathOrbSpawner;
		public Transform modelRoot;

		[Header("Audio")]
		public ControlledAudioSourceClip appearAudio;
		public ControlledAudioSourceClip hideAudio;
		public ControlledAudioSourceClip targettingAudio;
		public ControlledAudioSourceClip swingAudio;
		public ControlledAudioSourceClip hitGroundAudio;
		public ControlledAudioSourceClip hitPlayerAudio;
		public ControlledAudioSourceClip stuckAudio;
		public ControlledAudioSourceClip hitMusicAudio;
		public ControlledAudioSourceClip dieAudio;
		public ControlledAudioSourceClip idleAudio;
		public ControlledAudioSourceClip hurtAudio;

		[Header("Effects")]
		public OneShotParticles deathParticles;
		public ParticleSystem[] appearParticles;
		public RatacleGroundEffect groundEffect;
		public RatacleGroundEffect groundHitEffect;
		public Transform groundEffectPoint;
		public Transform groundHitEffectPoint;
		public ParticleSystem[] hitParticles;
		public MaterialFloatInterpolatee longShadow;
		public TInterpolator attackTarget;
	}
}
