/*
 * Keeps one manager that finds the object tagged "Player" in the current scene, caches its
 * components and exposes them, along with the player's flag-style PlayerState, through static
 * members. Most static reads go through Instance, which runs EnsureExistence first; that finds or
 * creates the manager and calls Initialize, which registers the player and hooks the animator
 * state listeners that feed IsIdle. State changes go through SetState, which XORs old and new
 * flags and calls handlers subscribed for the changed bits. The Can* checks read the same flags,
 * and GetState and SetState save and restore state, movement, sword and fight data in one fixed
 * order.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using ZaldeLix.State;
using UnityEngine;
using InControl;
using UnityEngine.Events;
using ZaldeLix;
using System.Collections.Generic;
using System;
using ZaldeLix.LegacyManagers;

/// <summary>
/// Manages all externally accessible player variables.
/// </summary>
public sealed class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Set by EnsureExistence or Start and cleared by OnDestroy and Destroy. HasInstance and
    /// IsManagerLoaded read it directly, so they never create a manager.
    /// </summary>
    private static PlayerManager instance = null;

    #region Private Fields
    /// <summary>
    /// Initialize looks for an object with this tag only in the current scene.
    /// </summary>
    const string PLAYER_TAG = "Player";
    // Animator parameters under the names the movement and slide code use.
    public const int PARAM_SPEED_BLEND = (int)PlayerAnimatorParameter.LocomotionSpeed;
    public const int PARAM_SPEED_SLOWDOWN_FACTOR = (int)PlayerAnimatorParameter.LocomotionSpeedMultiplier;
    public const int PARAM_FREEZE = (int)PlayerAnimatorParameter.Slide;
    public const int PARAM_NEW_MOVE_JUMP_TRIGGER = (int)PlayerAnimatorParameter.AutoWalk;
    /// <summary>
    /// PlayerState combined as bit flags. It is changed through SetState so that subscribed
    /// handlers fire, except on the save-restore path, which writes it directly.
    /// </summary>
    PlayerState state;

    /// <summary>
    /// Static, so the values outlive any one manager instance; only the animator enter and exit
    /// handlers registered in Register set them. Locomotion starts true so IsIdle can hold before
    /// the first Locomotion enter event arrives.
    /// </summary>
    private static bool isInLocomotionState = true;
    private static bool isInIdleState;
    private static bool isInAttackIdleState;

    /// <summary>
    /// Keys are the OR of the states passed to SubscribeStateHandler, so a handler subscribed for
    /// several states sits under one combined key. The HashSet ignores a second subscription of the
    /// same delegate under that key.
    /// </summary>
    Dictionary<PlayerState, HashSet<Action<PlayerState, PlayerState>>> eventMap;
         
    /// <summary>
    /// These fields hide the inherited transform, collider and gameObject members, so inside this
    /// class they refer to the player; the manager's own Transform is reached through
    /// base.transform.
    /// </summary>
    Transform transform;
    Collider collider;
    PlayerMovement movement;
    PlayerJump jumping;
    CharacterController controller;
    PlayerAutoMove autoMove;
    PlayerFight fight;
    PlayerHealth health;
    PlayerInventory inventory;
    PlayerInteract interact;
    SwordController swordController;
    Rigidbody rigidBody;
    GameObject gameObject;
    Animator animator;
    ControlledAnimator controlledAnimator;
    AnimatorParameterWrapper<PlayerAnimatorParameter> parameters;
    LayerMask playerMask;
    PlayerSlide playerSlide;
    PlayerKnockBack knockback;
    PlayerStrikeEffect strikeEffect;
    PlayerAppearance playerAppearance;
    PlayerDodgePrediction dodgePrediction;
    PlayerAnimationWalk animationWalk;
    PlayerTalk talk;
    PlayerVibration vibration;
    Renderer[] renderers;
    int layer;

    /// <summary>
    /// Null when no tagged object was found; PlayerExists tests it, and in that case every cached
    /// component field also stays null.
    /// </summary>
    GameObject playerObject;
    /// <summary>
    /// Built only when the player has a CharacterController; Cast sweeps this shape.
    /// </summary>
    Capsule playerCapsule;
    #endregion
    #region Static

    public static bool HasInstance => instance != null;

    /// <summary>
    /// Falls back to 0 when no CharacterController was cached.
    /// </summary>
    public static float SkinWidth
    {
        get
        {
            var controller = Controller;

            if (controller != null)
            {
                return controller.skinWidth;
            }
            else
            {
                return 0;
            }
        }
    }

    public static bool IsManagerLoaded => instance != null;

    public static int Layer => Instance.layer;

    /// <summary>
    /// IsManagerLoaded is checked first, so with no manager this returns false without PlayerExists
    /// creating one through Instance.
    /// </summary>
    public static bool PlayerManagerAndPlayerExists => IsManagerLoaded && PlayerExists;

    /// <summary>
    /// Goes through Instance, so reading it may create the manager.
    /// </summary>
    public static bool PlayerExists => Instance.playerObject != null;

    public static LayerMask PlayerMask => Instance.playerMask;

    /// <summary>
    /// Falls back to Vector3Utility.forward when no player Transform was cached.
    /// </summary>
    public static Vector3 Forward
    {
        get
        {
            var transform = Transform;

            if (transform != null)
            {
                return transform.forward;
            }
            else
            {
                return Vector3Utility.forward;
            }
        }
    }

    /// <summary>
    /// Unlike Forward and Rotation, this has no fallback, so both reads and writes need a
    /// registered player.
    /// </summary>
    public static Vector3 Position
    {
        get => Transform.position;
        set => Transform.position = value;
    }

    /// <summary>
    /// Reads fall back to the identity rotation, and writes are dropped, when no player Transform
    /// was cached.
    /// </summary>
    public static Quaternion Rotation
    {
        get
        {
            var transform = Transform;

            if (transform != null)
            {
                return transform.rotation;
            }
            else
            {
                return QuaternionUtility.identity;
            }
        }
        set
        {
            var transform = Transform;

            if (transform != null)
            {
                transform.rotation = value;
            }
        }
    }

    public static Transform Transform => Instance.transform;
    public static Collider Collider => Instance.collider;
    public static PlayerMovement Movement => Instance.movement;
    public static PlayerJump Jumping => Instance.jumping;
    public static CharacterController Controller => Instance.controller;
    public static Rigidbody Rigidbody => Instance.rigidBody;
    public static GameObject GameObject => Instance.gameObject;
    public static PlayerAutoMove AutoMove => Instance.autoMove;
    public static PlayerFight Fight => Instance.fight;
    public static PlayerHealth Health => Instance.health;
    public static PlayerInventory Inventory => Instance.inventory;
    /// <summary>
    /// Checks Inventory for null first, so with no inventory component this is false.
    /// </summary>
    public static bool IsInventoryOpen => Inventory != null && Inventory.InventoryOpen;
    public static PlayerInteract Interact => Instance.interact;
    public static SwordController Sword => Instance.swordController;
    public static PlayerTalk Talk => Instance.talk;
    public static PlayerVibration Vibration => Instance.vibration;
    public static Animator Animator => Instance.animator;
    public static PlayerAnimationWalk AnimationWalk => Instance.animationWalk;
    public static ControlledAnimator ControlledAnimator => Instance.controlledAnimator;
    public static Vector3 AnimatorDeltaPosition => ControlledAnimator.DeltaPosition;
    public static Quaternion AnimatorDeltaRotation => ControlledAnimator.DeltaRotation;

    /// <summary>
    /// Register hooks the Locomotion, Idle and AttackIdle flags through these forwarders to the
    /// player's ControlledAnimator.
    /// </summary>
    public static void AddStateEnterListener(string state, Action handler) => ControlledAnimator.AddStateEnterListener(state, handler);
    public static void AddStateExitListener(string state, Action handler) => ControlledAnimator.AddStateExitListener(state, handler);

    public static void AddStateMachineEnterListener(string state, Action handler) => ControlledAnimator.AddStateMachineEnterListener(state, handler);
    public static void AddStateMachineExitListener(string state, Action handler) => ControlledAnimator.AddStateMachineExitListener(state, handler);

    public static AnimatorParameterWrapper<PlayerAnimatorParameter> Parameters => Instance.parameters;
    public static Capsule Capsule => Instance.playerCapsule;
    public static PlayerSlide Slide => Instance.playerSlide;

    public static bool Cast(Vector3 direction)
    {
        return Cast(direction, out _);
    }

    /// <summary>
    /// Sweeps the cached capsule from Position along direction against a mask built from the
    /// player's own layer, returning the cast's result and hit data.
    /// </summary>
    public static bool Cast(Vector3 direction, out RaycastHit hitInfo)
    {
        return Capsule.CapsuleCast(Position, direction, LayerUtility.LayerToMask(Layer), out hitInfo);
    }

    public static PlayerKnockBack KnockBack => Instance.knockback;
    public static PlayerAppearance PlayerAppearance => Instance.playerAppearance;
    public static PlayerDodgePrediction DodgePrediction => Instance.dodgePrediction;
    public static Renderer[] Renderers => Instance.renderers;
    public static PlayerStrikeEffect StrikeEffect => Instance.strikeEffect;

    /// <summary>
    /// The player manager instance
    /// </summary>
    public static PlayerManager Instance
    {
        get
        {
            EnsureExistence();
            return instance;
        }
    }

    public static PlayerState State => Instance.state;

    /// <summary>
    /// Ensures the player manager exists
    /// </summary>
    public static void EnsureExistence()
    {
        // ReferenceEquals tests the C# reference rather than Unity's overloaded ==, so a destroyed
        // manager still referenced here counts as present until OnDestroy clears the field.
        if (ReferenceEquals(instance, null))
        {
            // An existing manager in the scene is reused before a new GameObject carrying the
            // component is made.
            PlayerManager playerManager = PlayerManager.FindObjectOfType<PlayerManager>();

            if (playerManager == null)
            {
                GameObject managerObject = new GameObject("PlayerManager", new Type[] { typeof(PlayerManager) });
                playerManager = managerObject.GetComponent<PlayerManager>();
            }

            // instance is set before Initialize because Register calls AddStateEnterListener,
            // which reaches ControlledAnimator through Instance; with instance still null, that
            // call would re-enter EnsureExistence and run Initialize again.
            instance = playerManager;
            instance.Initialize();
        }
    }

    #endregion
    #region Monobehaviour
	/// <inheritdoc/>
    void Start()
    {
        // When EnsureExistence has already claimed this component, instance equals this and
        // Initialize is not run a second time.
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            Log.WarningNoContext("Multiple Player Managers in scene.");
            // Removes only the extra component, not its GameObject.
            Destroy(this);
        }
    }

	/// <inheritdoc/>
    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
    #endregion

    #region private methods

    void Initialize()
    {
        GameObject player = GameObjectUtility.FindWithTagInCurrentScene(PLAYER_TAG);

        // eventMap exists even when no player was found. State changes and (un)subscription
        // read it.
        eventMap = new Dictionary<PlayerState, HashSet<Action<PlayerState, PlayerState>>>();

        // With no player found, only eventMap is set and PlayerExists stays false.
        if (player != null)
        {
            Register(player);
        }

        // base.transform is the manager's own Transform, since the transform field here holds the
        // player's.
        base.transform.parent = ManagerRoot.SceneRoot;
    }

    void InitializePlayerMask()
    {
        // Uses the gameObject field, which Register has already set to the player, so the mask
        // covers the player's layer, not the manager's.
        playerMask = new LayerMask()
        {
            value = LayerUtility.LayerToMask(gameObject.layer)
        };
    }

    void Register(GameObject player)
    {
        playerObject = player;
        transform = playerObject.GetComponent<Transform>();
        collider = playerObject.GetComponent<Collider>();
        movement = playerObject.GetComponent<PlayerMovement>();
        jumping = playerObject.GetComponent<PlayerJump>();
        controller = playerObject.GetComponent<CharacterController>();
        rigidBody = playerObject.GetComponent<Rigidbody>();
        fight = playerObject.GetComponent<PlayerFight>();
        // Health and inventory are also searched in child objects, while the other components are
        // looked up only on the player root.
        health = playerObject.GetComponentInChildren<PlayerHealth>();
        inventory = playerObject.GetComponentInChildren<PlayerInventory>();
        interact = playerObject.GetComponent<PlayerInteract>();
        swordController = playerObject.GetComponent<SwordController>();
        animator = playerObject.GetComponent<Animator>();
        controlledAnimator = playerObject.GetComponent<ControlledAnimator>();
        // Wraps whatever GetComponent returned for controlledAnimator, so Parameters relies on
        // that component being present.
        parameters = new AnimatorParameterWrapper<PlayerAnimatorParameter>(controlledAnimator);
        playerSlide = playerObject.GetComponent<PlayerSlide>();
        knockback = playerObject.GetComponent<PlayerKnockBack>();
        strikeEffect = playerObject.GetComponent<PlayerStrikeEffect>();
        autoMove = playerObject.GetComponent<PlayerAutoMove>();
        playerAppearance = playerObject.GetComponent<PlayerAppearance>();
        dodgePrediction = playerObject.GetComponent<PlayerDodgePrediction>();
        animationWalk = playerObject.GetComponent<PlayerAnimationWalk>();
        talk = playerObject.GetComponent<PlayerTalk>();
        vibration = playerObject.GetComponent<PlayerVibration>();
        // Must come before the layer read and InitializePlayerMask, which both use this field.
        gameObject = playerObject;
        renderers = playerObject.GetComponentsInChildren<Renderer>();
        layer = gameObject.layer;
        InitializePlayerMask();

        if (controller != null)
        {
            // Copies center, height and radius once, so later changes to the controller's
            // dimensions are not reflected in Capsule.
            playerCapsule = new Capsule(controller.center, controller.height, controller.radius);
        }

        // Each pair keeps one static flag true between the named state's enter and exit events;
        // IsIdle reads all three flags.
        AddStateEnterListener("Locomotion", HandleLocomotionEnter);
        AddStateExitListener("Locomotion", HandleLocomotionExit);

        AddStateEnterListener("Idle", HandleIdleEnter);
        AddStateExitListener("Idle", HandleIdleExit);

        AddStateEnterListener("AttackIdle", HandleAttackIdleEnter);
        AddStateExitListener("AttackIdle", HandleAttackIdleExit);
    }

    void HandleLocomotionEnter()
    {
        isInLocomotionState = true;
    }

    void HandleLocomotionExit()
    {
        isInLocomotionState = false;
    }

    void HandleIdleEnter()
    {
        isInIdleState = true;
    }

    void HandleIdleExit()
    {
        isInIdleState = false;
    }

    void HandleAttackIdleEnter()
    {
        isInAttackIdleState = true;
    }

    void HandleAttackIdleExit()
    {
        isInAttackIdleState = false;
    }
    #endregion


    #region public methods
    public static bool IsPlayer(GameObject gameObject) => IsPlayer(gameObject.transform);
    public static bool IsPlayer(Component component) => IsPlayer(component.transform);
    /// <summary>
    /// Walks from transform up through its parents, so the player root and any descendant count as
    /// the player. With no registered player, Transform is null, no non-null ancestor equals it,
    /// and the result is false.
    /// </summary>
    public static bool IsPlayer(Transform transform)
    {
        for (var current = transform; current != null; current = current.parent)
        {
            if (current == Transform)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when State is exactly None, no primary movement input is active, and the animator
    /// is in Locomotion, Idle or AttackIdle.
    /// </summary>
    public static bool IsIdle => State == PlayerState.None && !InputManager.PrimaryVelocityActive && (isInLocomotionState || isInIdleState || isInAttackIdleState);

    #region State Checks

    public static bool CanUseControls => !Instance.state.IsAny(PlayerState.Dying, PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Waiting);
    public static bool CanMove => !TimeManager.IsPaused && !Instance.state.IsAny(PlayerState.Dying, PlayerState.Jumping, PlayerState.Interacting, PlayerState.Sliding);
    /// <summary>
    /// Builds on CanUseControls and CanMove, so pause and the states excluded there also block
    /// walking; CanTurn adds Dodging on top of this.
    /// </summary>
    public static bool CanWalk => !TimeManager.IsPaused && CanUseControls && CanMove && !Instance.state.IsAny(PlayerState.KnockedBack) && !IsInventoryOpen;
    public static bool CanTurn => CanWalk && !Instance.state.IsAny(PlayerState.Dodging);
    public static bool CanJump => !Instance.state.IsAny(PlayerState.Dying, PlayerState.Jumping, PlayerState.Carrying, PlayerState.Attacking);
    public static bool CanCough => !Instance.state.IsAny(PlayerState.Waiting);
    public static bool CanAutoWalk => !Instance.state.IsAny(PlayerState.Dying, PlayerState.Jumping, PlayerState.Sliding, PlayerState.Waiting);
    public static bool CanDodge => !Instance.state.IsAny(PlayerState.Dying, PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Jumping, PlayerState.Carrying, PlayerState.KnockedBack, PlayerState.Waiting, PlayerState.Interacting, PlayerState.Dodging, PlayerState.Sliding) && !IsInventoryOpen;
    public static bool CanAttack => Sword.Visible && !Instance.state.IsAny(PlayerState.Dying, PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Jumping, PlayerState.Carrying, PlayerState.KnockedBack, PlayerState.Waiting, PlayerState.Sliding) && !IsInventoryOpen;
    public static bool CanBeKnockedBack => !Instance.state.IsAny(PlayerState.Dying, PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Interacting, PlayerState.KnockedBack, PlayerState.Waiting, PlayerState.Jumping, PlayerState.Sliding);
    /// <summary>
    /// PlayerExists is checked first, so Fight is not read when no player is registered.
    /// </summary>
    public static bool CanBeAttacked => PlayerExists && Fight.attackable;
    public static bool CanDie => true;
    public static bool CanWait => !Instance.state.IsAny(PlayerState.Sliding);
    /// <summary>
    /// Adds AutoWalking, BezierWalking, Attacking and Dodging to the states that
    /// CanInteractWhenDone already excludes.
    /// </summary>
    public static bool CanInteract => CanInteractWhenDone && !Instance.state.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Attacking, PlayerState.Dodging);
    public static bool CanInteractWhenDone => !Instance.state.IsAny(PlayerState.Jumping, PlayerState.Carrying, PlayerState.KnockedBack, PlayerState.Waiting, PlayerState.Interacting, PlayerState.Sliding) && !IsInventoryOpen;
    public static bool CanSlide => !Instance.state.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Jumping, PlayerState.Carrying, PlayerState.Attacking, PlayerState.Waiting, PlayerState.Interacting, PlayerState.Sliding) && !IsInventoryOpen;
    public static bool CanOpenInventory => !Instance.state.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Jumping, PlayerState.Carrying, PlayerState.Attacking, PlayerState.Waiting, PlayerState.Interacting, PlayerState.Sliding, PlayerState.Dodging, PlayerState.Dying);
    public static bool CanBePushed => !Instance.state.IsAny(PlayerState.AutoWalking, PlayerState.BezierWalking, PlayerState.Interacting, PlayerState.Jumping, PlayerState.Carrying, PlayerState.Sliding, PlayerState.Dying);

    /// <summary>
    /// Goes through ChangeState, so handlers for the changed bits fire.
    /// </summary>
    public static void AddState(PlayerState state) => Instance.ChangeState(state);

    #endregion


    #region SendMessages

    /// <summary>
    /// Does nothing when no player is registered.
    /// </summary>
    public static void RegisterInteractable(Interactable interactable)
    {
        if (!PlayerExists)
        {
            return;
        }

        Interact.RegisterInteractable(interactable);
    }

    #endregion
    #endregion


    #region private methods
    void ChangeState(PlayerState state)
    {
        this.SetState(this.state.ChangeState(state));
    }

    /// <summary>
    /// The new value is stored before handlers run, so a handler reading State sees the new flags;
    /// both the new and previous values are also passed in.
    /// </summary>
    void SetState(PlayerState state)
    {
        var previousState = this.state;
        this.state = state;
        
        InvokeHandlers(this.state, previousState);
    }

    /// <summary>
    /// XOR keeps only the bits that differ: going from Jumping|Attacking to Attacking leaves
    /// Jumping, and handlers under each key that passes changed.IsAll are called with (new,
    /// previous). A handler must not add a key to eventMap or change the set being walked, since
    /// changing a Dictionary or HashSet during enumeration throws InvalidOperationException.
    /// </summary>
    void InvokeHandlers(PlayerState state, PlayerState previousState)
    {
        var changed = state ^ previousState;

        if (changed != PlayerState.None)
        {
            foreach (var playerState in eventMap.Keys)
            {
                if (changed.IsAll(playerState))
                {
                    foreach (var handler in eventMap[playerState])
                    {
                        handler(state, previousState);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Calls SetState directly with the value from RemoveState, so handlers fire for the bits that
    /// differ.
    /// </summary>
    public static void RemoveState(PlayerState state)
    {
        Instance.SetState(Instance.state.RemoveState(state));
    }

    /// <summary>
    /// Passes None through the same ChangeState path that AddState uses, so handlers fire for
    /// whatever bits the result changes.
    /// </summary>
    public static void RemoveAllStates()
    {
        Instance.ChangeState(PlayerState.None);
    }

    public static bool InState(PlayerState state)
    {
        return Instance.state.IsAll(state);
    }

    /// <summary>
    /// Subscribing with Jumping and Sliding stores the handler once under the single key
    /// Jumping|Sliding, creating that key's set on first use. Returns false when the handler was
    /// already under that key.
    /// </summary>
    public static bool SubscribeStateHandler(Action<PlayerState, PlayerState> handler, params PlayerState[] playerStates)
    {
        var eventMap = Instance.eventMap;
        HashSet<Action<PlayerState, PlayerState>> stateSet;
        var playerState = playerStates.OrCombine();

        if (!eventMap.TryGetValue(playerState, out stateSet))
        {
            stateSet = new HashSet<Action<PlayerState, PlayerState>>();
            eventMap.Add(playerState, stateSet);
        }

        return stateSet.Add(handler);
    }

    /// <summary>
    /// Removes the handler from every key's set and returns true if any set held it; sets left
    /// empty stay in eventMap.
    /// </summary>
    public static bool UnsubscribeHandler(Action<PlayerState, PlayerState> handler)
    {
        var changed = false;
        foreach (HashSet<Action<PlayerState, PlayerState>> handlerSet in Instance.eventMap.Values)
        {
            changed |= handlerSet.Remove(handler);
        }

        return changed;
    }

    /// <summary>
    /// Matches only the exact combined key, so a handler subscribed with Jumping and Sliding is not
    /// removed by a call with Jumping alone.
    /// </summary>
    public static bool UnsubscribeHandler(Action<PlayerState, PlayerState> handler, params PlayerState[] playerStates)
    {
        var eventMap = Instance.eventMap;
        HashSet<Action<PlayerState, PlayerState>> stateSet;
        var playerState = playerStates.OrCombine();

        return eventMap.TryGetValue(playerState, out stateSet) && stateSet.Remove(handler);
    }
    #endregion

    #region StateSaving

    /// <summary>
    /// Writes the state as an int, then movement, sword and fight data, and SetState(IReader) reads
    /// them back in this order. With no player, only a warning is logged and nothing is written.
    /// </summary>
    public static void GetState(IWriter writer)
    {
        if (PlayerExists)
        {
            writer.Write((int)State);
            Movement.GetState(writer);
            Sword.GetState(writer);
            Fight.GetState(writer);
        }
        else
        {
            instance.Warning("Player missing from scene.");
        }
    }

    /// <summary>
    /// Reads in the same order GetState writes, calling ControlledAnimator.DoReset after movement
    /// is restored and before sword and fight data are read.
    /// </summary>
    public static void SetState(IReader reader)
    {
        if (PlayerExists)
        {
            // Only the Waiting bit (128) is restored. The field is set directly, so no state
            // handlers fire.
            Instance.state = (PlayerState)(reader.ReadInt32() & (int)PlayerState.Waiting);
            Movement.SetState(reader);
            ControlledAnimator.DoReset();
            Sword.SetState(reader);
            Fight.SetState(reader);
        }
        else
        {
            instance.Warning("Player missing from scene.");
        }
    }

    #endregion
    /// <summary>
    /// Destroys the object held in the gameObject field, which is the player, then clears instance.
    /// The manager component remains, so the next Instance access finds it again and reruns
    /// Initialize.
    /// </summary>
    public static void Destroy()
    {
        Log.DebugNoContext("DESTROYED");
        Destroy(Instance.gameObject);
        instance = null;
    }
}
