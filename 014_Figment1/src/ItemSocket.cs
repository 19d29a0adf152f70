/*
 * Holds at most one inventory item in a socket. The item is accepted through ItemReceiver when
 * some ItemActivator lists it, and taken back through UseableObject when a listing activator
 * allows recovery. The held item is stored as two serialized fields behind the nullable
 * ContainedItem. SetItem keeps the spawned model, the light flicker materials and the
 * receiver/useable flags in step with it. Inserting or removing the item calls Invoke on each
 * activator that lists it, and Propagate pushes the current containsItem flags to all activators.
 * Save state is one signed byte.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

[RequireComponent(typeof(ItemReceiver))]
[RequireComponent(typeof(UseableObject))]
public sealed class ItemSocket : ErrorLessStateBehaviour, IActivationNode
{
    private const string ENABLED_LIGHT_NAME = "_GlowAmt";

    public ItemActivator[] activators;
    public bool containsItem;
    public InventoryItemType containedItem;

    private Transform itemContainer;
    private LightFlickerPingable lightFlicker;
    private UseableObject useableObject;
    private ItemReceiver itemReceiver;

    public InventoryItemType? ContainedItem
    {
        // Setting null only clears containsItem and leaves containedItem holding the last item,
        // which the getter then hides.
        get { return containsItem ? containedItem : default(InventoryItemType?); }
        set
        {
            containsItem = value.HasValue;
            if (containsItem)
                containedItem = value.Value;
        }
    }

    private void Awake()
    {
        lightFlicker = GetComponent<LightFlickerPingable>();
        itemContainer = transform.FindChildWithName("Item");
        itemReceiver = GetComponent<ItemReceiver>();
        useableObject = GetComponent<UseableObject>();
    }
    protected override void Start()
    {
        base.Start();
        useableObject.ActivatedChanged += Interact;
        // Start runs SetItem on the inspector-assigned item so its model and flags exist before
        // any interaction. It then registers as a sender.
        ItemReceiver.SubScribe(transform, CanUseItem, UseItem, this);
        SetItem(ContainedItem);
        ActivatableManager.RegisterSender(this);
    }

    public bool UseItem(InventoryItemType item)
    {
        // The item is taken from the inventory only after both checks pass. If RemoveInventoryItem
        // fails, the socket stays empty and returns false.
        if (HasItem)
            return false;
        if (Fits(item))
            if (InventoryManager.Instance.RemoveInventoryItem(item)) {
                SetItem(item);
                UpdateActivation(item, true);
                return true;
            }
        return false;
    }

    public bool CanUseItem(InventoryItemType item)
    {
        return !HasItem && Fits(item);
    }

    private void UpdateActivation(InventoryItemType item, bool containsItem)
    {
        for (int i = 0; i < activators.Length; i++) {
            // Only activators listing this item are notified; null entries are skipped.
            if (activators[i] != null && activators[i].Contains(item))
                activators[i].Invoke(this, containsItem);
        }
    }

    private bool Fits(InventoryItemType item)
    {
        for (int i = 0; i < activators.Length; i++) {
            if (activators[i] != null)
                if (activators[i].Contains(item))
                    return true;
        }
        return false;
    }
    private bool CanRecoverItem(InventoryItemType item)
    {
        for (int i = 0; i < activators.Length; i++) {
            // Recovery needs one activator that both allows recovery and lists the item. Another
            // activator that merely lists it does not count.
            if (activators[i] != null && activators[i].canRecoverItem)
                if (activators[i].Contains(item))
                    return true;
        }
        return false;
    }

    public void Interact(bool use)
    {
        // Only the activation edge (use == true) does anything. Deactivation is ignored.
        if (use) {
            if (ContainedItem != null && CanRecoverItem(ContainedItem.Value)) {
                // The item is copied before SetItem(null) clears ContainedItem, so
                // UpdateActivation can still find the activators that list it.
                InventoryItemType item = ContainedItem.Value;
                InventoryManager.Instance.AddInventoryItem(ContainedItem.Value, false);
                SetItem(null);
                UpdateActivation(item, false);
            }
        }
    }

    public override void GetState(IWriter writer)
    {
        // An empty socket is written as -1, so item values must fit in 0–127 to round-trip through
        // the sbyte.
        writer.WriteSByte(HasItem ? (sbyte)ContainedItem.Value : (sbyte)-1);
    }

    public override void SetState(IReader reader)
    {
        int state = reader.ReadSByte(); 
        // Any negative byte loads as empty. Loading restores only the model and flags, while
        // activator flags are left to Propagate.
        SetItem(state >= 0 ? (InventoryItemType)state : default(InventoryItemType?));
    }

    private void SetItem(InventoryItemType? item)
    {
        ContainedItem = item;

        if (item != null)
            SetItemModel((InventoryItemType)item);
        else
            ClearItemModel();
        // The socket is usable only while holding a recoverable item, and it accepts items only
        // while empty.
        useableObject.CanBeUsed = item != null && CanRecoverItem(item.Value);
        itemReceiver.canReceiveItem = item == null;
    }

    private void SetItemModel(InventoryItemType item)
    {
        // Clearing first keeps at most one model under the container. The cloned renderer's
        // material joins the flicker list so the item glows with the socket.
        ClearItemModel();
        Transform clone = UnityEngine.Object.Instantiate(InventoryManager.Instance.GetInventoryItemPrefab(item).gameObject).GetComponent<Transform>();
        if (lightFlicker != null)
            lightFlicker.Materials.Add(clone.GetComponentInChildren<Renderer>().material);
        clone.transform.SetParent(itemContainer, false);
    }

    private void ClearItemModel()
    {
        foreach (Transform child in itemContainer.GetChildrenArray())
            GameObject.Destroy(child.gameObject);
        if (lightFlicker != null)
            lightFlicker.Materials.Clear();
    }

    public bool HasItem
    {
        get { return ContainedItem != null; }
    }

    public IEnumerable<IActivationNode> Receivers
    {
        get
        {
            // A lazy iterator that flattens the receivers of every non-null activator. It yields
            // nothing if the array is null.
            if (activators != null)
                foreach (ItemActivator activator in activators)
                {
                    if (activator != null)
                        foreach (IActivationNode activationNode in activator.Receivers)
                        {
                            yield return activationNode;
                        }
                }
        }
    }
    public void Propagate()
    {
        // Grid is passed to Contains only in the branch where an item is held, so it never reaches
        // an activator.
        InventoryItemType item = ContainedItem != null ? (InventoryItemType)ContainedItem : InventoryItemType.Grid;
        for (int i = 0; i < activators.Length; i++) {
            if (activators[i] != null) {
                // When empty, every activator is set false. When holding an item, only activators
                // listing it are set true, and the others keep their current flag.
                if (ContainedItem != null) {
                    if (activators[i].Contains(item))
                        activators[i].containsItem = true;
                } else
                    activators[i].containsItem = false;
                activators[i].Propagate(this);
            }
        }
    }
    public Vector3 Position { get { return CachedTransform.position; } }
}
