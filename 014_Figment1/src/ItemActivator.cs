/*
 * Ties a set of item types to two trigger collections, one for insertion and one for removal.
 * Invoke sends a contained flag to the insert triggers and its inverse to the remove triggers,
 * then records it. Propagate re-sends the recorded flag with no delay, and Receivers lists the
 * targets of both collections.
 */
using System;
using System.Collections.Generic;
using ZaldeLix.Identifiable;


[Serializable]
public sealed class ItemActivator
{
    public enum ItemAction
    {
        ItemInserted,
        ItemRetrieved,
    }

    
    public bool playerKeepsItem;
    public ItemCollection items;
    public bool canRecoverItem;

    public BehaviourTriggerCollection insertTriggers = new BehaviourTriggerCollection("On Insert Item");
    public BehaviourTriggerCollection retrieveTriggers = new BehaviourTriggerCollection("On Remove Item");

    [UnityEngine.HideInInspector]
    public bool containsItem;

    public void Propagate(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender)
    {
        // The two collections always receive opposite flags, mirroring Invoke.
        insertTriggers.Propagate(sender, containsItem, 0f);
        retrieveTriggers.Propagate(sender, !containsItem, 0f);
    }

    public bool Contains(InventoryItemType item)
    {
        return items.Contains(item);
    }

    public void Invoke(ZaldeLix.Identifiable.ErrorLessStateBehaviour sender, bool containsItem, float animationDelay = 0f)
    {
        insertTriggers.Invoke(sender, containsItem, animationDelay);
        retrieveTriggers.Invoke(sender, !containsItem, animationDelay);
        // Recorded after both invokes so that Propagate can replay it later.
        this.containsItem = containsItem;
    }

    public IEnumerable<IActivationNode> Receivers
    {
        get
        {
            if (insertTriggers != null)
                foreach (var n in insertTriggers.Receivers)
                    yield return n;

            if (retrieveTriggers != null)
                foreach (var n in retrieveTriggers.Receivers)
                    yield return n;
        }
    }
}
