/*
 * Represents an object the player can use or hand an item to. It gathers interact positions from
 * child transforms and finds or accepts its Useable and ItemReceiver. Button hint text comes
 * either from its own fields or from a hint source. On Start it registers with PlayerManager and
 * ActivatableManager. Two saved flags record whether the start and end animation triggers have
 * fired; they are written, read and replayed through the trigger collections. SetBeingUsed hands
 * the Useable a break action that forwards to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.Identifiable;
using Figment;

public sealed class Interactable : ZaldeLix.Identifiable.ErrorLessStateBehaviour, IActivationNode {
    [Tooltip("Children of this object are used as interact positions.")]
    public Transform interactNodesParent;
    [Tooltip("The maximum distance from an interact node that this interactable may be used from.")]
    public float range = 1.8f;
    [EnumFlag]
    [Tooltip("Which interactiontypes (if any) requires the player to approach the interact position before inteaction.")]
    public InteractType walkBeforeInteract = InteractType.Use | InteractType.UseItem;

    [Tooltip("Title word for this interactable (Battery, Teddy Bear, Item Socket, etc.)")]
    [HideInInspector] // Use buttonHintSource rather than title in inspector
    public LocalizationID title;

    [HideInInspector, Tooltip("The source to retrieve the button hints from.")]
    public InteractButtonHintPingable buttonHintSource;
    [Tooltip("Set to true to hide the item use hint when the interactable can't receive an item.")]
    [HideInInspector] // Use buttonHintSource rather than hideItemUseHint in inspector
    public bool hideItemUseHint;
    [Tooltip("Set to true to hide the use hint when the interactable can't be interacted with.")]
    public bool hideUseHint;
    [Tooltip("Title word for using this interactable (Pick up, Use, Kick, etc.)")]
    [LocalizationMigration("useTitle")]
    [HideInInspector] // Use buttonHintSource rather than useTitle in inspector
    public Localization LOCALIZATION_useTitle = LocalizationID.ACTION_USE;
    [HideInInspector] public LocalizationID useTitle = LocalizationID.ACTION_USE;

    [Tooltip("The useable of this interactable.")]
    public Useable useable;

    [Tooltip("The item receiver of this interactable.")]
    public ItemReceiver itemReceiver;

    private ItemSocket itemSocket;
    public ItemSocket ItemSocket => itemSocket;

    private ItemReceiverPingable itemReceiverPingable;
    public ItemReceiverPingable ItemReceiverPingable => itemReceiverPingable;

    /// <summary>
    /// Stored by SetBeingUsed and invoked through BreakInteraction. Every SetBeingUsed call
    /// replaces it, with null when no callback is given.
    /// </summary>
    private Action<Interactable> breakCallback;

    /// <summary>
    /// Saved state that records whether each animation trigger has fired. Propagate replays these
    /// flags to the trigger receivers.
    /// </summary>
    private bool wasAnimationStarted;
    private bool wasAnimationEnded;

    [HideInInspector]
    [LocalizationMigration("title")]
    public Localization LOCALIZATION_title = LocalizationID.EMPTY;

    public enum InteractHintMode {
        Static,
        FromScript
    }

    [Tooltip("Children of this object are used as interact positions.")]
    public InteractHintMode hintMode;

    public Localization Title {
        get {
            if(hintMode == InteractHintMode.FromScript) {
                // In FromScript mode the title comes from the hint source's current set. It falls
                // back to EMPTY when there is no source or the source returns null.
                return ButtonHintSet?.LOCALIZATION_title ?? LocalizationID.EMPTY;
            }
            else {
                return LOCALIZATION_title;
            }
        }
    }

    public Localization UseTitle {
        get {
            if(hintMode == InteractHintMode.FromScript) {
                return ButtonHintSet?.LOCALIZATION_useTitle ?? LocalizationID.EMPTY;
            }
            else {
                return LOCALIZATION_useTitle;
            }
        }
    }

    public bool HideItemUseHint {
        get {
            if(hintMode == InteractHintMode.FromScript) {
                var hints = ButtonHintSet;
                // With no hint set in FromScript mode this returns false, so the hint is shown
                // rather than hidden.
                return hints != null && hints.hideItemUseHint;
            }
            else {
                return hideItemUseHint;
            }
        }
    }

    public bool HideUseHint {
        get {
            if(hintMode == InteractHintMode.FromScript) {
                var hints = ButtonHintSet;
                return hints != null && hints.hideInteractUseHint;
            }
            else {
                return hideUseHint;
            }
        }
    }

    private ButtonHintSet ButtonHintSet {
        get {
            if(buttonHintSource != null) {
                // Queried on every access, so hints follow the source's current state instead of a
                // cached copy.
                return buttonHintSource.GetHints();
            }
            else {
                return null;
            }
        }
    }

    #region Unity Methods

    void Awake() {
        // Set state defaults in case NoSaveDataState decides not to call SetState
        wasAnimationStarted = false;
        wasAnimationEnded = false;

        LoadInteractPositions();
        LoadComponents();
    }

    void Reset() {
        LoadComponents();
    }

    protected override void Start() {
        base.Start();
        // Registration happens in Start, after the Awake calls of scene objects have loaded their
        // interact nodes and components.
        PlayerManager.RegisterInteractable(this);
        ActivatableManager.RegisterSender(this);
    }
    #endregion

    private void LoadComponents() {
        // Inspector-assigned references take priority; only empty slots are filled from this
        // GameObject. itemSocket and itemReceiverPingable are always looked up again.
        if(Useable == null) {
            Useable = GetComponent<Useable>();
        }

        if(ItemReceiver == null) {
            ItemReceiver = GetComponent<ItemReceiver>();
        }

        itemSocket = GetComponent<ItemSocket>();
        itemReceiverPingable = GetComponent<ItemReceiverPingable>();
    }

    private void LoadInteractPositions() {
        // Reset to empty first, so the error check below also covers a missing parent.
        interactNodes = new InteractNode[] { };
        if(interactNodesParent != null) {
            var tempList = new List<InteractNode>();
            // Initialize all interactPositions
            foreach(Transform child in interactNodesParent.GetChildren()) {
                // Don't bother initializing if the gameobject is inactive
                if(child.gameObject.activeSelf) {
                    // Inactive children are skipped. An active child without an InteractNode gets
                    // one added, so every active child becomes an interact position.
                    var interactNode = child.gameObject.GetComponent<InteractNode>();
                    if(interactNode == null) {
                        interactNode = (child.gameObject.AddComponent<InteractNode>());
                    }
                    tempList.Add(interactNode);
                }
            }
            interactNodes = tempList.ToArray();
        }

        // Log an error if interactNodes is still empty
        if(interactNodes.Length < 1) {
            // Only logged; the interactable keeps running with an empty node array.
            this.Error("No interact nodes found for {0}", name);
        }
    }

    #region Animation triggers
    public BehaviourTriggerCollection onInteractStartAnimation;

    public void OnInteractStartAnimation() {
        onInteractStartAnimation.Invoke(this);
        // The flag is set after the triggers are invoked, so a receiver reacting to the trigger
        // still sees it as false.
        wasAnimationStarted = true;
    }

    public BehaviourTriggerCollection onInteractEndAnimation;

    public void OnInteractEndAnimation() {
        onInteractEndAnimation.Invoke(this);
        wasAnimationEnded = true;
    }

    #endregion


    #region Interactable Capabilities
    /// <summary>
    /// Returns true if this interactable can be interacted with in any way
    /// </summary>
    public bool CanInteract => CanUse || CanReceiveItem;

    /// <summary>
    /// Returns true if this interactable is usable
    /// </summary>
    public bool CanUse => Useable != null && Useable.CanBeUsed;

    /// <summary>
    /// Returns true if this interactable can receive any item
    /// </summary>
    public bool CanReceiveItem => ItemReceiver != null && ItemReceiver.canReceiveItem;

    /// <summary>
    /// Returns true if this interactable can receive the given item type.
    /// </summary>
    public bool CanReceiveThisItem(InventoryItemType item) => CanReceiveItem && ItemReceiver.CanUse(item);

    #endregion

    #region Interact nodes
    private InteractNode[] interactNodes;
    public InteractNode[] InteractNodes => interactNodes;

    /// <summary>
    /// Squared range: the default of 1.8 gives 3.24.
    /// </summary>
    public float SquareRange => range * range;
    public Vector3 Position => CachedTransform.position;
    #endregion

    #region Useable

    /// <summary>
    /// Requires a Useable to be assigned; CanUse checks for one.
    /// </summary>
    public UseType UseType => Useable.useType;

    /// <summary> Container for playable functionality. </summary>
    public Useable Useable {
        get => useable;
        private set => useable = value;
    }
    #endregion

    #region Item Receiver
    /// <summary> Container for item functionality.</summary>
    public ItemReceiver ItemReceiver {
        get => itemReceiver;
        private set => itemReceiver = value;
    }

    /// <summary>
    /// Use the given inventory item.
    /// </summary>
    public bool UseItem(InventoryItemType item) => ItemReceiver.Use(item);

    #endregion

    #region InteractType

    /// <summary>
    /// Bit tests on walkBeforeInteract. The default of Use | UseItem makes both properties true.
    /// </summary>
    public bool WalkBeforeUse => (walkBeforeInteract & InteractType.Use) != 0;
    public bool WalkBeforeUseItem => (walkBeforeInteract & InteractType.UseItem) != 0;

    #endregion

    #region Activatable Node

    /// <summary>
    /// Receivers of the start trigger come first, then those of the end trigger, with no
    /// de-duplication.
    /// </summary>
    public IEnumerable<IActivationNode> Receivers =>
        onInteractStartAnimation.Receivers.Concat(onInteractEndAnimation.Receivers);

    #endregion

    #region Use and Break

    /// <summary>
    /// Marks the current interactable as being in use. Notice that it can not be interacted with until set false again.
    /// </summary>
    public void SetBeingUsed(bool beingUsed, Action<Interactable> breakCallback = null) {
        this.breakCallback = breakCallback;
        // Without a callback the Useable receives a null break action, and the previously stored
        // callback is cleared as well.
        var breakAction = breakCallback == null ? (Action)null : BreakInteraction;
        Useable.SetBeingUsed(beingUsed, breakAction);
    }

    #endregion

    #region State
    public override void SetState(IReader reader) {
        // Read booleans
        BooleanReader booleanReader = new BooleanReader(reader);
        // Must read in the same order that GetState writes: started first, then ended.
        wasAnimationStarted = booleanReader.Read();
        wasAnimationEnded = booleanReader.Read();
    }

    public override void GetState(IWriter writer) {
        // Write booleans

        BooleanWriter bw = new BooleanWriter(writer);
        bw.Write(wasAnimationStarted);
        bw.Write(wasAnimationEnded);
        bw.Close();
    }

    public void Propagate() {
        // Replays the saved flags to the trigger receivers, for example after state has been
        // loaded.
        onInteractStartAnimation.Propagate(this, wasAnimationStarted);
        onInteractEndAnimation.Propagate(this, wasAnimationEnded);
    }

    #endregion

    #region Assign callback methods

    private void BreakInteraction() {
        breakCallback?.Invoke(this);
    }

    public void SetUseable(Useable useable) {
        // A useable can be assigned only once. A second call logs both component names and keeps
        // the first.
        if (Useable != null) {
            LogError("Attempting to assign useable [{0}] but useable has already been assigned to [{1}]",
                GetComponentNameSafe(useable), GetComponentNameSafe(Useable));
            return;
        }
        Useable = useable;
    }

    public void SetItemReceiver(ItemReceiver itemReceiver) {
        if (ItemReceiver != null) {
            LogError("Attempting to assign item receiver [{0}] but item receiver has already been assigned to [{1}]", GetComponentNameSafe(itemReceiver), GetComponentNameSafe(ItemReceiver));
            return;
        }
        ItemReceiver = itemReceiver;
    }

    private void LogError(string format, params object[] args) {
        // The caller's message is formatted first and then wrapped in the class prefix.
        this.Error("[Interactable] {0}", string.Format(format, args));
    }

    static string GetComponentNameSafe(Component component) {
        // Unity's overloaded null check also treats a destroyed component as null, so it is
        // reported as "Null".
        if (component == null) {
            return "Null";
        }
        else {
            return component.name;
        }
    }
    #endregion
}
