/*
 * Drives a hidden burrowing enemy through a fixed-step state machine. It rises from below its
 * spawn point when the player comes within aggro range and chases with a NavMeshAgent. It stops
 * now and then to sneeze out a RatSmudge, and it returns and digs back down when the player gets
 * too far away. Each FixedUpdate runs CheckAIState for transitions and per-state movement, then
 * SetTarget to steer the agent, then UpdateLookDirection to turn the body. SetAIState performs
 * each state's entry actions, and sneezeStartTime is shared as the timer for the chase cooldown
 * and every sneeze phase.
 */
using UnityEngine;
using UnityEngine.AI;
using ZaldeLix;
using ZaldeLix.Utility;

public sealed class RatMockup : MonoBehaviour
{
	/// <summary>
	/// Attack and Sneeze both run the same sneeze sequence; they differ in how they are entered and
	/// in which look target UpdateLookDirection uses.
	/// </summary>
	public enum AIState
	{
		Hide, Appear, Chase, Return, Dodge, Dig, Attack, Sneeze
	}

    /// <summary>
    /// Phases of the sneeze sequence, advanced by Sneeze and checked by Hit to decide whether
    /// damage counts.
    /// </summary>
    public enum SneezeState
    {
        Prepare, Sneeze, Dazed
    }

	private Vector3 startPosition;
	private Vector3 hidePosition;

	public float chaseSpeed;
	public float returnSpeed;
    public float digSpeed;
    public float dodgeSpeed;
    public float rotationSpeed;

	public float aggroRange;
	public float calmRange;
	public float attackRange;
    /// <summary>
    /// Start time of the current timed phase; SetAIState and Sneeze overwrite it, so an Inspector
    /// value is replaced once Chase, Attack or Sneeze is entered.
    /// </summary>
    public float sneezeStartTime;
	public float sneezePrepareTime;
	public float sneezeDazeTime;

	private Transform cachedTransform;

	private NavMeshAgent navMeshAgent;

	private AIState aiState;

    /// <summary>
    /// Damage only lands while dazed, so two dazed hits destroy the rat.
    /// </summary>
    private int hitPoints = 2;

	private Vector3 previousPlayerPosition;
    private Vector3 dodgeDestination;

    public RatSmudge ratSmudgePrefab;
    private SneezeState sneezeState;

    /// <summary>
    /// Whole seconds of chasing before a sneeze; both bounds are inclusive.
    /// </summary>
    public int minimumRandomSneezeCooldown;
    public int maximumRandomSneezeCooldown;

    private int randomSneezeCooldown;

    private Material cachedMaterial;

    private void Awake()
    {
        cachedTransform = transform;
        // Reading material gives this renderer its own instance, so the colour changes in Sneeze
        // affect only this rat.
        cachedMaterial = GetComponentInChildren<Renderer>().material;
        navMeshAgent = GetComponent<NavMeshAgent>();
        // The agent stays idle until Chase or Return, and rotation is left to UpdateLookDirection.
        navMeshAgent.isStopped = true;
        navMeshAgent.updateRotation = false;
        startPosition = cachedTransform.position;
        // The rat starts 1.5 units along Vector3Utility.down from where it was placed and rises
        // back to startPosition in Appear.
        hidePosition = startPosition + Vector3Utility.down * 1.5f;
        cachedTransform.position = hidePosition;
        randomSneezeCooldown = GetRandomSneezeCooldown();
    }

    void FixedUpdate()
    {
        CheckAIState();
        SetTarget();
        UpdateLookDirection();
    }

	private int GetRandomSneezeCooldown()
	{
        // The int overload excludes its maximum, hence the + 1; with 3 and 5 the result is 3, 4 or
        // 5.
        return UnityEngine.Random.Range(minimumRandomSneezeCooldown, maximumRandomSneezeCooldown + 1);
	}

    private void CheckAIState()
    {
        switch (aiState)
        {
            case AIState.Hide:
                // Squared distances avoid a square root; an aggroRange of 4 is compared against
                // 16.
                if ((PlayerManager.Transform.position - cachedTransform.position).sqrMagnitude < aggroRange * aggroRange)
                {
                    SetAIState(AIState.Appear);
                }
                break;
            case AIState.Appear:
                Appear();
                break;
            case AIState.Chase:
                // The sneeze timer is checked first, so it wins even when the player is out of
                // calm range or inside attack range.
                if (Time.time - sneezeStartTime > randomSneezeCooldown)
                {
                    SetAIState(AIState.Sneeze);
                }
                else if ((PlayerManager.Transform.position - cachedTransform.position).sqrMagnitude > calmRange * calmRange)
                {
                    SetAIState(AIState.Return);
                }
                else if ((PlayerManager.Transform.position - cachedTransform.position).sqrMagnitude < attackRange * attackRange)
                {
                    SetAIState(AIState.Attack);
                }
                break;
            case AIState.Return:
                // Reaching startPosition leaves the agent without a path, which is the cue to dig
                // back down.
                if (!navMeshAgent.hasPath)
                {
                    SetAIState(AIState.Dig);
                }
                break;
            case AIState.Dodge:
                Dodge();
                break;
            case AIState.Dig:
                Dig();
                break;
            case AIState.Attack:
                Sneeze();
                break;
            case AIState.Sneeze:
                Sneeze();
                break;
        }
    }

    private void SetAIState(AIState state)
    {
        aiState = state;
        switch (state)
        {
            case AIState.Hide:
                break;
            case AIState.Appear:
                break;
            case AIState.Chase:
                navMeshAgent.isStopped = false;
                navMeshAgent.speed = chaseSpeed;
                sneezeStartTime = Time.time;
                break;
            case AIState.Return:
                navMeshAgent.isStopped = false;
                navMeshAgent.speed = returnSpeed;
                navMeshAgent.SetDestination(startPosition);
                break;
            case AIState.Dodge:
                navMeshAgent.isStopped = true;
                // Places the destination 1.5 units directly away from the player at the rat's own
                // height; a rat at the origin and a player at (3, 5, 4) give (-0.9, 0, -1.2).
                dodgeDestination = cachedTransform.position - ((PlayerManager.Transform.position.ReplaceY(cachedTransform.position.y) - cachedTransform.position).normalized * 1.5f);
                break;
            case AIState.Dig:
                navMeshAgent.isStopped = true;
                break;
            case AIState.Attack:
            case AIState.Sneeze:
                navMeshAgent.isStopped = true;
                // Restarting the timer here lets Prepare measure sneezePrepareTime from the moment
                // of entry.
                sneezeStartTime = Time.time;
                sneezeState = SneezeState.Prepare;
                break;
        }
    }

    private void SetTarget()
    {
        switch (aiState)
        {
            case AIState.Chase:
                // Repaths only when the player has moved or the agent has come to rest, rather
                // than requesting a new path every fixed step.
                if ((previousPlayerPosition != PlayerManager.Transform.position) || (navMeshAgent.velocity == Vector3Utility.zero))
                {
                    previousPlayerPosition = PlayerManager.Transform.position;
                    navMeshAgent.SetDestination(previousPlayerPosition);
                }
                break;
            case AIState.Return:
                if (!navMeshAgent.hasPath)
                {
                    navMeshAgent.SetDestination(startPosition);
                }
                break;
        }
    }

    private void UpdateLookDirection()
    {
        // Identity is kept when the direction is zero, so in that case the rat turns toward the
        // default orientation.
        Quaternion lookRotation = QuaternionUtility.identity;
        if (aiState == AIState.Attack)
        {
            Vector3 lookDirection = previousPlayerPosition.ReplaceY(cachedTransform.position.y) - cachedTransform.position;
            if (lookDirection != Vector3Utility.zero)
            {
                lookRotation = Quaternion.LookRotation(lookDirection, Vector3Utility.up);
            }
        }
        else
        {
            // Corner 0 is the agent's current position, so corner 1 is the next waypoint; without
            // one, the agent's simulated next position is used.
            Vector3[] pathCorners = navMeshAgent.path.corners;
            Vector3 lookAtPosition = navMeshAgent.nextPosition;
            if (pathCorners.Length > 1)
            {
                lookAtPosition = pathCorners[1];
            }
            
            Vector3 lookDirection = lookAtPosition.ReplaceY(cachedTransform.position.y) - cachedTransform.position;
            if (lookDirection != Vector3Utility.zero)
            {
                lookRotation = Quaternion.LookRotation(lookDirection, Vector3Utility.up);
            }
        }
        // Inside FixedUpdate, Time.deltaTime is the fixed step; at 180 degrees per second and a
        // 0.02 step, the rat turns at most 3.6 degrees per update.
        cachedTransform.rotation = Quaternion.RotateTowards(cachedTransform.rotation, lookRotation, rotationSpeed * Time.deltaTime);
    }

    private void Appear()
    {
        // MoveTowards never overshoots, so the position eventually equals startPosition, and
        // Vector3 equality, which tolerates tiny differences, ends the rise.
        GetComponent<Rigidbody>().MovePosition(Vector3.MoveTowards(cachedTransform.position, startPosition, Time.deltaTime * digSpeed));
        if (cachedTransform.position == startPosition)
        {
            SetAIState(AIState.Chase);
        }
    }

    private void Dig()
    {
        // Works the same way as Appear, sinking to hidePosition before Hide resumes its aggro
        // check.
        GetComponent<Rigidbody>().MovePosition(Vector3.MoveTowards(cachedTransform.position, hidePosition, Time.deltaTime * digSpeed));
        if (cachedTransform.position == hidePosition)
        {
            SetAIState(AIState.Hide);
        }
    }

    private void Dodge()
    {
        GetComponent<Rigidbody>().MovePosition(Vector3.MoveTowards(cachedTransform.position, dodgeDestination, Time.deltaTime * dodgeSpeed));
        if (cachedTransform.position == dodgeDestination)
        {
            // Re-entering Chase also restarts the sneeze cooldown.
            SetAIState(AIState.Chase);
        }
    }

	private void Sneeze()
	{
		switch (sneezeState)
        {
            case SneezeState.Prepare:
                cachedMaterial.color = Color.red;
                if (Time.time - sneezeStartTime > sneezePrepareTime)
                {
                    sneezeState = SneezeState.Sneeze;
                    sneezeStartTime = Time.time;
                }
                break;
            case SneezeState.Sneeze:
                // The smudge spawns one unit in front of the rat, and only once, because the phase
                // changes immediately.
                Instantiate(ratSmudgePrefab, cachedTransform.position + transform.forward, cachedTransform.rotation);
                sneezeState = SneezeState.Dazed;
                sneezeStartTime = Time.time;
                cachedMaterial.color = Color.green;
                break;
            case SneezeState.Dazed:
                if (Time.time - sneezeStartTime > sneezeDazeTime)
                {
                    cachedMaterial.color = Color.white;
                    // The stopped agent has zero velocity, so SetTarget sends it toward this
                    // position on the next step.
                    previousPlayerPosition = PlayerManager.Transform.position;
                    SetAIState(AIState.Chase);
                }
                break;
        }
    }

    public void Hit()
    {
        // Hits count only in the Dazed phase of a sneeze; any hit, counted or not, then switches
        // the rat to Dodge.
        if (aiState == AIState.Attack || aiState == AIState.Sneeze)
        {
            if (sneezeState == SneezeState.Dazed)
            {
                hitPoints--;
                if (hitPoints <= 0)
                {
                    Destroy(gameObject);
                }
            }
        }
        SetAIState(AIState.Dodge);
    }
}
