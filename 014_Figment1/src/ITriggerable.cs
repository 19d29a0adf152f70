using UnityEngine;

/// <summary>
/// Receives the trigger events that TriggerEnter, TriggerExit and TriggerStay children forward.
/// </summary>
public interface ITriggerable
{
    void TriggerEnter(Collider collider, GameObject trigger = null);

    void TriggerExit(Collider collider, GameObject trigger = null);
}
