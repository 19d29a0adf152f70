/*
 * Forwards this child collider's trigger-enter events to every ITriggerable on its parent, which
 * it collects once in Awake.
 */
using UnityEngine;

public sealed class TriggerEnter : MonoBehaviour
{
    private ITriggerable[] triggerables;

    private void Awake()
    {
        triggerables = transform.parent.GetComponents<ITriggerable>();
    }

    public void OnTriggerEnter(Collider collider)
    {
        foreach (ITriggerable triggerable in triggerables)
        {
            triggerable.TriggerEnter(collider);
        }
    }
}
