using ZaldeLix.Identifiable;
using System;
using UnityEngine;
using ZaldeLix.State;


[RequireComponent(typeof(ItemReceiver))]
[RequireComponent(typeof(UseableObject))]
public sealed class ItemReceiverPingable : PingableStateBehaviour
{
    /// <summary>
    /// Target to call on (any) item insert.
    /// </summary>
    [Tooltip("Target to call on (any) item insert.")]
    public BehaviourTriggerCollection itemInsertions = new BehaviourTriggerCollection("On Insert Item");

    /// <summary>
    /// Target to call on (any) item removal.
    /// </summary>
    [Tooltip("Target to call on (any) item removal.")]
    public BehaviourTriggerCollection itemRemovals = new BehaviourTriggerCollection("On Remove Item");

    /// <summary>
    /// An array of Item Activations. An Item Activation represents sets of actions for the items defined in the items set.
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAs("itemInserts")]
    [Tooltip("An array of Item Activations. An Item Activation represents sets of actions for the items defined in the items set.")]
    public ItemActivator[] itemActivations;

    /// <summary>
    /// If true, the item receiver will start by containing the item defined in "Contained Item". If false, the item receiver will start empty regardless of what "Contained Item" is set to.
    /// </summary>
    [Tooltip("If true, the item receiver will start by containing the item defined in \"Contained Item\". If false, the item receiver will start empty regardless of what \"Contained Item\" is set to.")]
    public bool containsItem;

    /// <summary>
    /// If "Contains Item" is true, this is the item the item receiver will contain at the start.
    /// </summary>
    [Tooltip("If \"Contains Item\" is true, this is the item the item receiver will contain at the start.")]
    public InventoryItemType containedItem;

    /// <summary>
    /// Returns/sets the item the item receiver should contain. Use null for "no item".
    /// Changing this value will also retrigger understanding for other ActivatableBehaviour's
    /// </summary>
    public InventoryItemType? ContainedItem
    {
        get
        {
            if (containsItem)
                return containedItem;
            else
                return null;
        }
        set
        {
            //see if anything is to be updated
            if (ContainedItem == value)
                return; //no change = no update

            //preserve current value for later
            var old = ContainedItem;

            containsItem = value != null;
            //if it contains item, set it
            if (containsItem)
                containedItem = value.Value;

            //update activations
            for (int i = 0; i < itemActivations.Length; i++)
            {
                var activation = itemActivations[i];
                if (activation != null)
                {
                    //remove old insertions
                    if (old != null)
                        if (activation.Contains(old.Value))
                            activation.Invoke(this, false); //false = item not there

                    if (ContainedItem != null)
                        if (activation.Contains(ContainedItem.Value))
                            activation.Invoke(this, true);
                }
            }

            // The general insert and remove triggers fire on every change, whatever the item.
            itemInsertions.Invoke(this, ContainedItem != null);
            itemRemovals.Invoke(this, ContainedItem == null);
        }
    }

    /// <summary>
    /// Invokes the "Player keeps item" activators when using the given item.
    /// </summary>
    void InvokePlayerKeepsItem(InventoryItemType item)
    {
        //mark each activation
        for (int i = 0; i < itemActivations.Length; i++)
        {
            ItemActivator activation = itemActivations[i];

            //skip invalid activations
            if (activation == null)
                continue;

            //only if the activation allows it
            if (!activation.playerKeepsItem)
                continue;

            //only if contains
            if (!activation.Contains(item))
                continue;

            // Player-kept items only fire activation triggers; the receiver stays empty and can
            // take another item.
            itemActivations[i].Invoke(this, true);
        }
    }

    /// <summary>
    /// Returns true if the item receiver contains an item.
    /// </summary>
    public bool HasItem => ContainedItem != null;

    #region Private
    ItemReceiver cachedItemReceiver;
    UseableObject interactableObject;
    #endregion

    /// <summary>
    /// Activation flags are rebuilt from the serialized fields before Start registers anything, so
    /// Propagate sees consistent state.
    /// </summary>
    void Awake()
    {
        UpdateContainsItem();

        cachedItemReceiver = GetComponent<ItemReceiver>();

        interactableObject = GetComponent<UseableObject>();
    }

    protected override void Start()
    {
        base.Start();
        interactableObject.ActivatedChanged += Use;
        ItemReceiver.SubScribe(transform, CanUseItem, UseItem, this);

        ActivatableManager.RegisterSender(this);
    }

    void UpdateContainsItem()
    {
        for (int i = 0; i < itemActivations.Length; i++)
            itemActivations[i].containsItem = containsItem ? itemActivations[i].Contains(containedItem) : false;
    }

    public override void Propagate()
    {
        for (int i = 0; i < itemActivations.Length; i++)
            itemActivations[i].Propagate(this);
        itemInsertions.Propagate(this, HasItem);
        itemRemovals.Propagate(this, !HasItem);
    }

    /// <summary>
    /// Checks if the given item can be received. Returns false if the given item is null.
    /// </summary>
    bool Fits(InventoryItemType item)
    {
        for (int i = 0; i < itemActivations.Length; i++)
        {
            if (itemActivations[i] != null)
                if (itemActivations[i].Contains(item))
                    return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false if any matching activation requires the item to be taken; an item with no
    /// matching activation counts as kept.
    /// </summary>
    bool PlayerKeepsItem(InventoryItemType item)
    {
        for (int i = 0; i < itemActivations.Length; i++)
        {
            if (itemActivations[i] != null)
                if (itemActivations[i].Contains(item))
                    if (!itemActivations[i].playerKeepsItem)
                        return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the item/removes it from the inventory.
    /// Makes the save "storable".
    /// </summary>
    public bool UseItem(InventoryItemType item)
    {
        //containers can only receive one item and this is occupied
        if (HasItem)
            return false;

        if (!cachedItemReceiver.canReceiveItem)
            return false;

        bool playerKeepsItem = PlayerKeepsItem(item);



        if (Fits(item))
        {
            var manager = InventoryManager.Instance;
            // Removal from the inventory is tried only when the item is not kept, so a failed
            // removal leaves everything unchanged.
            if (playerKeepsItem || manager.RemoveInventoryItem(item))
            {
                if (playerKeepsItem)
                {
                    InvokePlayerKeepsItem(item);
                }
                else
                {
                    ContainedItem = item;
                }

                UpdateCanInteract();

                return true;
            }
        }

        return false;
    }

    public bool CanUseItem(InventoryItemType item)
    {
        return !HasItem && cachedItemReceiver.canReceiveItem && Fits(item);
    }

    public bool CanRecoverItem(InventoryItemType item)
    {
        for (int i = 0; i < itemActivations.Length; i++)
        {
            if (itemActivations[i] != null)
                if (itemActivations[i].canRecoverItem)
                    if (itemActivations[i].Contains(item))
                        return true;
        }

        return false;
    }

    /// <summary>
    /// Taking the item back needs an activation for that item that allows recovery; the item goes
    /// back to the inventory before the triggers fire.
    /// </summary>
    public void Use(bool activated)
    {       //interact removes the item if you can
        if (activated)
            if (ContainedItem != null)
                if (CanRecoverItem(ContainedItem.Value))
                {
                    InventoryManager.Instance.AddInventoryItem(ContainedItem.Value, false);
                    ContainedItem = null;
                    UpdateCanInteract();
                }
    }

    void UpdateCanInteract()
    {
        // The object is usable only while it holds an item that can be recovered.
        interactableObject.CanBeUsed = ContainedItem != null && CanRecoverItem(ContainedItem.Value);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }

    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                cachedItemReceiver.canReceiveItem = parameter.boolParameter;
                break;
            case PingParameterType.Reset:
                ContainedItem = null;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Restores the flags and item without firing triggers; each activation's flag is rebuilt to
    /// match.
    /// </summary>
    public override void SetState(ZaldeLix.State.IReader reader)
    {
        var state = reader.ReadByte();

        containsItem = BooleanPacker.Get(state, 0);
        cachedItemReceiver.canReceiveItem = BooleanPacker.Get(state, 1);

        if (containsItem)
            containedItem = (InventoryItemType)reader.ReadByte();

        for (int i = 0; i < itemActivations.Length; i++)
            itemActivations[i].containsItem = containsItem ? itemActivations[i].Contains(containedItem) : false;

        UpdateCanInteract();
    }

    /// <summary>
    /// Byte layout: bit 0 contains item, bit 1 can receive; the item id follows as one byte only
    /// when one is held.
    /// </summary>
    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        byte state = 0;

        state = BooleanPacker.Set(state, 0, containsItem);
        state = BooleanPacker.Set(state, 1, cachedItemReceiver.canReceiveItem);

        writer.WriteByte(state);

        if (containsItem)
            writer.WriteByte((byte)containedItem);
    }

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers
    {
        get
        {
            var nodes = new IActivationNode[0] as System.Collections.Generic.IEnumerable<IActivationNode>;
            for (int i = 0; i < itemActivations.Length; i++)
            {
                var activation = itemActivations[i];

                System.Collections.Generic.IEnumerable<IActivationNode> activationNodes = activation.Receivers;
                nodes = System.Linq.Enumerable.Concat(nodes, activationNodes);
            }

            // The general insert and remove receivers are included as well.
            nodes = System.Linq.Enumerable.Concat(nodes, itemInsertions.Receivers);
            nodes = System.Linq.Enumerable.Concat(nodes, itemRemovals.Receivers);

            return nodes;
        }
    }
}
