/*
 * Lets the player use objects and give them inventory items. Every frame it picks the nearest
 * registered interactable that has an active node within range and no obstruction in between. It
 * then updates the on-screen button hint and advances a small state machine. A Use press in Idle
 * either interacts on the spot or auto-walks to the node, rotates to face it, and then interacts.
 * An animation event performs the actual use, and entering the animator's Locomotion state
 * (InteractionDoneHandler) returns the machine to Idle. CurrentInteractable, interactionType and
 * nearestObjectInteractPosition are shared by all these steps, and the node is re-evaluated every
 * frame, even while walking or rotating.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using InControl;
using UnityEngine;
using Figment;

public sealed class PlayerInteract : MonoBehaviour, PlayerAutoMove.IPlayerAutoMoveCallbackHandler,
    IIdentifiable {

    public enum InteractionState {
        Idle,
        WalkingToObject,
        RotatingToObject,
        PreInteract,
        PostUse
    }

    public enum InteractionType {
        None,
        Use,
        UseItem
    }

    private enum ErrorSpeechType {
        Default,
        Scrapbook
    }

    /// <summary>
    /// The public events only wrap the private SafeAction fields, so subscribers are added to and
    /// removed from those fields.
    /// </summary>
    public event Action<Interactable> NearestObjectChanged {
        add => nearestObjectChanged.Subscribe(value);
        remove => nearestObjectChanged.Unsubscribe(value);
    }

    public event Action<Interactable> NearestObjectStateChanged {
        add => nearestObjectStateChanged.Subscribe(value);
        remove => nearestObjectStateChanged.Unsubscribe(value);
    }

    public event Action<Interactable> CurrentObjectChanged {
        add => currentInteractableChanged.Subscribe(value);
        remove => currentInteractableChanged.Unsubscribe(value);
    }

    public Interactable CurrentInteractable {
        get => currentInteractable;
        // Listeners are invoked before the field is assigned, so a handler that reads
        // CurrentInteractable still sees the previous object. Unlike NearestInteractable, the
        // event is raised on every set, including null to null.
        set {
            currentInteractableChanged.Invoke(value);
            currentInteractable = value;
        }
    }

    public Interactable NearestInteractable {
        get => nearestInteractable;
        set {
            // Raised only on a real change, and before assignment, so a handler reading the
            // property still sees the old nearest object.
            if (nearestInteractable != value) {
                nearestObjectChanged.Invoke(value);
            }

            nearestInteractable = value;
        }
    }

    /// <summary>
    /// Uses Unity's object-to-bool conversion, so a destroyed or missing nearest interactable
    /// yields false.
    /// </summary>
    public bool CanReceiveItem => nearestInteractable && nearestInteractable.CanReceiveItem;

    /// <summary>
    /// The identifier is fixed at -1, and any assignment is discarded.
    /// </summary>
    public short Identifier {
        get => -1;
        set { }
    }

    public float interactionDistance;

    public ControlledAudioSource errorSpeech;
    public ControlledAudioSource errorScrapbookSpeech;

    public InteractionState interactionState;

    /// <summary>
    /// The transform of the node chosen by the latest nearest search, written every frame and null
    /// when nothing is in reach. Walking takes its destination from it, and rotating takes its
    /// target rotation from it.
    /// </summary>
    private Transform nearestObjectInteractPosition;

    private InteractionType interactionType;

    /// <summary>
    /// Stored only when an item use must first walk to the object; Use() hands it to the
    /// interactable later.
    /// </summary>
    private InventoryItemType currentItem;

    private Interactable currentInteractable;
    private Interactable nearestInteractable;

    /// <summary>
    /// Filled by RegisterInteractable and never pruned here, so destroyed entries stay and are
    /// skipped during the search.
    /// </summary>
    private List<Interactable> interactableList = new List<Interactable>();

    private SafeAction<Interactable> nearestObjectChanged =
        new SafeAction<Interactable>();

    private SafeAction<Interactable> nearestObjectStateChanged =
        new SafeAction<Interactable>();

    private SafeAction<Interactable> currentInteractableChanged =
        new SafeAction<Interactable>();

    #region Swords Spin

    public float interactVibrationDuration = 0.2f;
    [Header("Sword Spin")] public Vibration interactVibration;

    #endregion

    #region Monobehavior Messages

    private void Start() {
        // Entering Locomotion means the interact animation has finished, so this handler releases
        // the object and returns to Idle. Being hit only stops the interact animation flag.
        PlayerManager.AddStateEnterListener("Locomotion", InteractionDoneHandler);
        PlayerManager.Health.WasHit += StopInteract;

        SaveManager.OnPreLoad += OnPreLoad;
    }

    private void TrailAnimationEventHandler() {}

    private void Update() {
        // The nearest object is computed first so the hint and the state handlers act on this
        // frame's result.
        UpdateNearestInteractable();
        UpdateButtonHint();
        HandleInteractState();
    }

    /// <summary>
    /// Resets the interaction fields before a save is loaded. It leaves CurrentInteractable and the
    /// player's Interacting state untouched.
    /// </summary>
    private void OnPreLoad() {
        nearestObjectInteractPosition = null;
        interactionType = InteractionType.None;
        interactionState = InteractionState.Idle;
    }

    #endregion

    public void RegisterInteractable(Interactable interactable) {
        // There is no duplicate check; a repeated entry is just evaluated twice and cannot beat
        // itself, because the nearest search needs a strictly smaller distance.
        if (interactableList == null)
            interactableList = new List<Interactable>();

        interactableList.Add(interactable);
    }

    /// <summary>
    /// Succeeds only when the nearest object accepts this item and either no walk is needed or
    /// auto-walk is allowed. When a walk is needed, the item is stored and applied after arrival.
    /// Otherwise it is applied at once, and a false result plays the error line. Every other case
    /// clears the current object and plays an error line, the scrapbook variant for DUSTYSPICTURE.
    /// </summary>
    public void UseItem(InventoryItemType item) {
        if (NearestInteractable != null && NearestInteractable.CanReceiveThisItem(item)) {
            if (!NearestInteractable.WalkBeforeUseItem || PlayerManager.CanAutoWalk) {
                interactionType = InteractionType.UseItem;
                CurrentInteractable = NearestInteractable;

                // The immediate branch leaves interactionState unchanged, so no animation or state
                // transition follows a direct item use.
                if (CurrentInteractable.WalkBeforeUseItem) {
                    currentItem = item;
                    StartWalkToObject();
                }
                else if (!CurrentInteractable.UseItem(item)) {
                    PlayInteractErrorSpeech();
                }
                return;
            }
        }

        CurrentInteractable = null;

        if (item == InventoryItemType.DUSTYSPICTURE)
            PlayInteractErrorSpeech(ErrorSpeechType.Scrapbook);
        else
            PlayInteractErrorSpeech();
    }

    #region Update Current Interactable

    private void UpdateNearestInteractable() {
        // The node is written straight into the field, so it becomes null at the same moment
        // NearestInteractable does.
        if (GetNearestInteractable(out var newInteractable, out nearestObjectInteractPosition)) {
            NearestInteractable = newInteractable;
        }
        else {
            NearestInteractable = null;
        }
    }

    #endregion

    #region Handle Current State Change

    private void HandleInteractState() {
        switch (interactionState) {
            case InteractionState.Idle:
                HandleIdle();
                break;
            case InteractionState.RotatingToObject:
                HandleRotatingToObject();
                break;
            case InteractionState.PostUse:
                HandlePostUse();
                break;
            case InteractionState.WalkingToObject:
                HandleWalkingToObject();
                break;
            // PreInteract has no per-frame work and waits for the animation event to call
            // InteractAnimationEventHandler.
            case InteractionState.PreInteract:
                break;
        }
    }
    private void HandleIdle() {
        // Input is ignored while paused, while the inventory is animating or open, when Use was
        // not pressed this frame, or when the nearest object requires walking before item use but
        // auto-walk is disabled.
        if (TimeManager.IsPaused || IngameUIManager.IsAnimatingInventory || !InputManager.GameAction.Use.WasPressed ||
            PlayerManager.Inventory.InventoryOpen ||
            NearestInteractable != null && NearestInteractable.WalkBeforeUseItem && !PlayerManager.CanAutoWalk) {
            return;
        }

        if (NearestInteractable != null && NearestInteractable.CanUse) {
            interactionType = InteractionType.Use;
            CurrentInteractable = NearestInteractable;

            // If the object wants a walk but auto-walk is off, the interaction runs in place
            // instead.
            if (CurrentInteractable.WalkBeforeUse && PlayerManager.CanAutoWalk) {
                StartWalkToObject();
            }
            else if (SetInteracting(true)) {
                StartInteract(CurrentInteractable.UseType);
            }
            else {
                // SetInteracting(true) fails when PlayerManager.CanInteract is false, so the
                // selection is dropped and the error line plays.
                CurrentInteractable = null;
                PlayInteractErrorSpeech();
            }
        }
        else {
            PlayInteractErrorSpeech();
        }
    }

    /// <summary>
    /// The path target is the InteractNode's MoveDestination when that component exists, otherwise
    /// the node's own position; the facing always comes from the node transform. Passing this as
    /// the handler makes AutoMove report back through AutoMoveFinished. This depends on
    /// nearestObjectInteractPosition being the node found together with NearestInteractable.
    /// </summary>
    private void StartWalkToObject() {
        interactionState = InteractionState.WalkingToObject;
        PlayerAutoMove.PathNode node;

        InteractNode interactNode = nearestObjectInteractPosition.GetComponent<InteractNode>();
        if (interactNode != null) {
            node = new PlayerAutoMove.PathNode(interactNode.MoveDestination, nearestObjectInteractPosition.rotation);
        }
        else {
            node = new PlayerAutoMove.PathNode(nearestObjectInteractPosition.position,
                nearestObjectInteractPosition.rotation);
        }

        PlayerManager.AutoMove.TravelToDestination(null, node, 1f, float.PositiveInfinity, float.PositiveInfinity,
            this);
    }

    private void StartInteract(UseType useType) {
        // The state must be PreInteract before PlayAnimation runs, because the default branch
        // calls InteractAnimationEventHandler immediately, and that handler only acts in
        // PreInteract.
        interactionState = InteractionState.PreInteract;
        // So the camera does not jerk during the interact
        PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.Interact, true);

        PlayAnimation(useType);

        if (CurrentInteractable != null) {
            CurrentInteractable.OnInteractStartAnimation();
            InputManager.Vibrate(interactVibration, interactVibrationDuration);
        }
    }

    /// <summary>
    /// On arrival, the Interacting state is added and the rotation phase begins. A failed walk, or
    /// CanInteract being false, returns to Idle and clears the current object.
    /// </summary>
    private void InteractPositionReached(bool targetReached) {
        if (targetReached && SetInteracting(true)) {
            interactionState = InteractionState.RotatingToObject;
        }
        else {
            interactionState = InteractionState.Idle;
            CurrentInteractable = null;
        }
    }

    private void HandleRotatingToObject() {
        // The nearest object can vanish mid-rotation, for example when it goes out of range or
        // becomes blocked; the machine then drops back to Idle and removes Interacting.
        if (NearestInteractable == null) {
            interactionState = InteractionState.Idle;
            SetInteracting(false);
        }
        else {
            // RotateTowards steps in degrees, using the faster of the two turn speeds. With 360
            // deg/s and a 0.02 s frame, that is 7.2 degrees per frame.
            PlayerManager.Transform.rotation = Quaternion.RotateTowards(PlayerManager.Transform.rotation,
                nearestObjectInteractPosition.rotation,
                Mathf.Max(PlayerManager.Movement.stationaryTurnSpeed, PlayerManager.Movement.movingTurnSpeed) *
                Time.deltaTime);

            // Once approximately aligned, the rotation snaps to the exact target so the animation
            // starts from a precise facing.
            if (PlayerManager.Transform.rotation.Approximately(nearestObjectInteractPosition.rotation)) {
                PlayerManager.Parameters.SetFloat(PlayerAnimatorParameter.LocomotionSpeed, 0f);
                PlayerManager.Transform.rotation = nearestObjectInteractPosition.rotation;

                // The interaction type can only be Use or Use Item
                UseType type;
                switch (interactionType) {
                    case InteractionType.Use:
                        type = CurrentInteractable.UseType;
                        break;
                    case InteractionType.UseItem:
                        type = UseType.Grab;
                        break;
                    default:
                        // Logs and returns while still in RotatingToObject, so the same check
                        // repeats on the next frame.
                        this.Error("Unexpected interact mode ({0}).", interactionType);
                        return;
                }
                StartInteract(type);
            }
        }
    }

    /// <summary>
    /// Each listed use type is sent to the animator as its enum integer, and its clip later raises
    /// the animation event.
    /// </summary>
    private void PlayAnimation(UseType useType) {
        switch (useType) {
            case UseType.TurnHandle:
            case UseType.Grab:
            case UseType.Kick:
            case UseType.FastKick:
            case UseType.Push:
            case UseType.InteractHigh:
            case UseType.SwordPickup:
            case UseType.Knock:
                PlayerManager.Parameters.SetInt(PlayerAnimatorParameter.InteractState, (int)useType);
                PlayerManager.Parameters.SetFloat(PlayerAnimatorParameter.LocomotionSpeed, 0f);
                break;
            // Use types without a clip complete synchronously: the use runs now, and the machine
            // is back in Idle before PlayAnimation returns.
            default:
                InteractAnimationEventHandler();
                InteractionDoneHandler();
                break;
        }
    }

    // Called by animation event
    private void InteractAnimationEventHandler() {
        // The state guard makes the use run once per StartInteract, even if the event fires again.
        if (interactionState == InteractionState.PreInteract) {
            Use();
            interactionState = InteractionState.PostUse;
        }
    }

    private void HandlePostUse() {
        // CurrentInteractable must be non-null here. None and Push act as held interactions: they
        // end when Interacting is removed elsewhere, Use is released, or Attack is pressed.
        switch (CurrentInteractable.UseType) {
            case UseType.None:
            case UseType.Push:
                // We keep interacting as long as the button is used
                if (!PlayerManager.InState(PlayerState.Interacting) || !InputManager.GameAction.Use.IsPressed ||
                    InputManager.GameAction.Attack.WasPressed) {
                    StopInteract();
                }

                break;
            default:
                // We stop interacting after use
                StopInteract();
                break;
        }
    }

    private void HandleWalkingToObject() {
        // The walk is aborted by Cancel or Attack, by the object ceasing to be interactable, or by
        // the AutoWalking state being removed elsewhere. The path is then cleared and the result
        // is treated as a failed arrival.
        if (InputManager.GameAction.Cancel.WasPressed || InputManager.GameAction.Attack.WasPressed ||
            CurrentInteractable != null && !CurrentInteractable.CanInteract ||
            !PlayerManager.InState(PlayerState.AutoWalking)) {
            PlayerManager.RemoveState(PlayerState.AutoWalking);
            PlayerManager.AutoMove.ClearPath();
            InteractPositionReached(false);
        }
    }

    private void InteractionDoneHandler() {
        // Only plain uses are released here; item uses never call SetBeingUsed(true), so they have
        // nothing to release.
        if (interactionType == InteractionType.Use) {
            BreakInteraction();
        }

        SetInteracting(false);
        interactionState = InteractionState.Idle;
    }

    /// <summary>
    /// A plain use marks the object as being used and registers a break callback; an item use
    /// passes the stored currentItem.
    /// </summary>
    private void Use() {
        switch (interactionType) {
            case InteractionType.Use:
                ActivateObject();
                break;
            case InteractionType.UseItem:
                CurrentInteractable.UseItem(currentItem);
                break;
        }

        // TurnHandle and Push keep the interact animation running; every other type clears it
        // right after use.
        switch (CurrentInteractable.UseType) {
            case UseType.TurnHandle:
            case UseType.Push:
                break;
            case UseType.None:
                interactionState = InteractionState.Idle;
                StopInteract();
                break;
            default:
                StopInteract();
                break;
        }
    }

    #endregion

    private bool SetInteracting(bool interact) {
        // Removing the state always succeeds. Adding it needs PlayerManager.CanInteract, and the
        // return value tells the caller whether the change was applied.
        if (!interact || PlayerManager.CanInteract) {
            if (interact) {
                PlayerManager.AddState(PlayerState.Interacting);
            }
            else {
                PlayerManager.RemoveState(PlayerState.Interacting);
            }

            return true;
        }

        return false;
    }

    #region Error/Unsucessful Sound

    private void PlayInteractErrorSpeech(ErrorSpeechType type = ErrorSpeechType.Default) {
        ControlledAudioSource source = null;
        if (type == ErrorSpeechType.Scrapbook) {
            source = errorScrapbookSpeech;
        }
        else {
            source = errorSpeech;
        }
        // Skipping a clip that is already playing stops repeated presses from restarting or
        // overlapping it.
        if (PlayerManager.CanUseControls && !source.IsPlaying) {
            source.Play();
        }
    }

    #endregion

    private void BreakInteractionWithInteractable(Interactable interactable) {
        // The callback is ignored when it comes from an object other than the current one, so a
        // stale callback cannot end a newer interaction.
        if (CurrentInteractable == interactable || CurrentInteractable == null)
            BreakInteraction();
    }
    /// <summary>
    /// Releases the object and stops the animation flag, but keeps interactionState and
    /// CurrentInteractable.
    /// </summary>
    public void BreakInteraction() {
        if (CurrentInteractable != null) {
            CurrentInteractable.SetBeingUsed(false, null);
        }

        StopInteract();
    }

    private void StopInteract() {
        // The Interact bool acts as a once-only guard. Hits, post-use and the done handler can all
        // call this, but OnInteractEndAnimation fires once per StartInteract.
        if (PlayerManager.Parameters.GetBool(PlayerAnimatorParameter.Interact)) {
            PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.Interact, false);

            if (CurrentInteractable != null) {
                CurrentInteractable.OnInteractEndAnimation();
            }
        }
    }

    private void ActivateObject() {
        // The interactable keeps this callback and can end the interaction itself through
        // BreakInteractionWithInteractable.
        CurrentInteractable.SetBeingUsed(true, BreakInteractionWithInteractable);
    }

    #region Display Button Hint

    /// <summary>
    /// There are four hint layouts. With the inventory closed and something interactable in reach,
    /// flags come from GetHint and the use label is UseTitle, or the generic ACTION_USE when the
    /// object cannot be used. With the inventory closed and nothing valid, the hint is cleared with
    /// zero flags. With the inventory open, fixed close-inventory and use-item labels are shown,
    /// plus the title when an object is near.
    /// </summary>
    private void UpdateButtonHint() {
        Interactable activeInteractable = NearestInteractable;
        if (!PlayerManager.IsInventoryOpen) {
            if (PlayerManager.CanInteractWhenDone && activeInteractable != null) {
                IngameUIManager.SetButtonHint(GetHint(activeInteractable), activeInteractable.Title,
                    activeInteractable.CanUse ? activeInteractable.UseTitle : LocalizationID.ACTION_USE);
            }
            else {
                IngameUIManager.SetButtonHint(0, "EMPTY", "EMPTY", "EMPTY");
            }
        }
        else if (activeInteractable != null) {
            IngameUIManager.SetButtonHint(
                ButtonHintType.Use
                | ButtonHintType.UseItem
                | ButtonHintType.Title, activeInteractable.Title, "ACTION_CLOSE_INVENTORY", "ACTION_USE_ITEM");
        }
        else {
            IngameUIManager.SetButtonHint(
                ButtonHintType.UseItem, "EMPTY", "ACTION_CLOSE_INVENTORY", "EMPTY");
        }
    }

    /// <summary>
    /// Builds the flags from the object itself. For example, a titled, usable object that accepts
    /// no items yields Title | Use, while an object titled "EMPTY" gets no Title flag.
    /// </summary>
    private static ButtonHintType GetHint(Interactable interactable) {
        ButtonHintType hint = (ButtonHintType)0;
        if ((string)interactable.Title != "EMPTY")
            hint |= ButtonHintType.Title;
        if (interactable.CanUse)
            hint |= ButtonHintType.Use;
        if (interactable.CanReceiveItem)
            hint |= ButtonHintType.UseItem;
        return hint;
    }
    #endregion

    #region Nearest Interact Node

    private bool GetNearestInteractable(out Interactable nearestInteractable, out Transform nearestInteractNode) {
        nearestInteractable = null;
        nearestInteractNode = null;
        float nearestSquareDistance = float.PositiveInfinity;

        for (int i = 0; i < interactableList.Count; i++) {
            Interactable interactable = interactableList[i];
            if (interactable == null || !interactable.CanInteract) continue;
            // Each object's range is capped by the best distance found so far, so a later object
            // wins only with a strictly nearer node. Example: A has SquareRange 9 and a node at 4,
            // so the best becomes 4. B has SquareRange 25 and a node at 6; its cap is min(4, 25) =
            // 4, and 6 is not below 4, so A stays. On a tie, the earlier list entry wins.
            float interactableSquaredRange = Mathf.Min(nearestSquareDistance, interactable.SquareRange);
            if (GetNearestReachableNode(interactable.InteractNodes, out Transform node, ref interactableSquaredRange)) {
                nearestInteractable = interactable;
                nearestInteractNode = node;
                nearestSquareDistance = interactableSquaredRange;
            }
        }
        return nearestInteractable != null;
    }

    /// <summary>
    /// The ref value is both the upper limit and the result: it shrinks only when a closer,
    /// reachable, active node is found. Squared distances avoid square roots.
    /// </summary>
    private bool GetNearestReachableNode(InteractNode[] nodes, out Transform nearestNode,
        ref float nearestSquareDistance) {
        nearestNode = null;
        var anyNodeFound = false;

        for (var i = 0; i < nodes.Length; i++) {
            InteractNode interactNode = nodes[i];
            if (interactNode != null && interactNode.IsActive) {
                Transform node = interactNode.transform;
                float squareDistance = Vector3.SqrMagnitude(PlayerManager.Position - node.position);
                if (squareDistance < nearestSquareDistance && IsReachable(node.position)) {
                    // Need to remember, would not be able to find the nearest node otherwise
                    nearestNode = node;
                    nearestSquareDistance = squareDistance;
                    anyNodeFound = true;
                }
            }
        }

        return anyNodeFound;
    }

    /// <summary>
    /// Casts a ray from the player to the node, both raised 0.2 units, against
    /// PlayerManager.PlayerMask. The node counts as reachable only if nothing is hit, and triggers
    /// follow the global physics setting.
    /// </summary>
    private bool IsReachable(Vector3 destination) {
        Vector3 start = PlayerManager.Position.AddY(0.2f);
        destination = destination.AddY(0.2f);
        Vector3 deta = destination - start;
        ReadOnlyArray<RaycastHit> hits =
            PhysicsUtility.RaycastVolatile(start, deta, deta.magnitude, PlayerManager.PlayerMask,
                QueryTriggerInteraction.UseGlobal);

        return hits.Length == 0;
    }
    #endregion


    /// <summary>
    /// Callback from PlayerAutoMove when the walk ends; success decides between rotating and
    /// returning to Idle.
    /// </summary>
    public void AutoMoveFinished(bool success) {
        InteractPositionReached(success);
    }
}
