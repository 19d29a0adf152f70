/*
 * Re-exposes Unity's trigger-stay, enter and exit callbacks as subscribable events that pass this
 * component and the other collider, so one handler can serve many volumes. ColliderArray is a
 * serializable wrapper around a Collider array that converts to the array implicitly.
 */
using System;
using ZaldeLix.Utility;
using UnityEngine;

[Serializable]
public sealed class ColliderArray
{
    public Collider[] colliders;

    /// <summary>
    /// Reads the field of the given instance, so converting a null ColliderArray throws.
    /// </summary>
    public static implicit operator Collider[](ColliderArray array)
        => array.colliders;
}

public sealed class ColliderEvents : MonoBehaviour
{
    private SafeAction<ColliderEvents, Collider> onTriggerStay = new SafeAction<ColliderEvents, Collider>();
    private SafeAction<ColliderEvents, Collider> onTriggerEnter = new SafeAction<ColliderEvents, Collider>();
    private SafeAction<ColliderEvents, Collider> onTriggerExit = new SafeAction<ColliderEvents, Collider>();

    public event Action<ColliderEvents, Collider> TriggerEnter
    {
        add => onTriggerEnter.Subscribe(value);
        remove => onTriggerEnter.Unsubscribe(value);
    }

    public event Action<ColliderEvents, Collider> TriggerExit
    {
        add => onTriggerExit.Subscribe(value);
        remove => onTriggerExit.Unsubscribe(value);
    }

    public event Action<ColliderEvents, Collider> TriggerStay
    {
        add => onTriggerStay.Subscribe(value);
        remove => onTriggerStay.Unsubscribe(value);
    }

    /// <summary>
    /// Each callback simply invokes its matching event with this component as the sender.
    /// </summary>
    private void OnTriggerStay(Collider other) => onTriggerStay.Invoke(this, other);
    private void OnTriggerEnter(Collider other) => onTriggerEnter.Invoke(this, other);
    private void OnTriggerExit(Collider other) => onTriggerExit.Invoke(this, other);
}
