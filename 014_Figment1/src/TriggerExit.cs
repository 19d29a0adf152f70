/*
 * Forwards trigger-exit events from this child collider to ITriggerable components collected in
 * Awake, passing its own GameObject along. Depending on propagationDepth, it collects from the
 * parent and from further ancestors.
 */
using LinqExtensions;
using UnityEngine;

public sealed class TriggerExit : MonoBehaviour
{
    [Range(1, 5)]
    public int propagationDepth = 1;

    private ITriggerable[] triggerables;

    private void Awake()
    {
        Transform t = transform.parent;
        triggerables = transform.parent.GetComponents<ITriggerable>();

        // With depth 3, components from the parent and two more ancestors are merged. Once no
        // further parent exists, nothing more is added.
        for (int i = 1; i < propagationDepth; i++)
        {
            if (t.parent != null)
            {
                triggerables = System.Linq.Enumerable.ToArray(triggerables.Union(t.parent.GetComponents<ITriggerable>()));
                t = t.parent;
            }
        }
    }

    public void OnTriggerExit(Collider collider)
    {
        foreach (ITriggerable triggerable in triggerables)
        {
            triggerable.TriggerExit(collider, gameObject);
        }
    }
}
