/*
 * Turns repeated trigger-stay contacts into throttled TriggerEnter calls. They go to ITriggerable
 * components on the parent and up to propagationDepth minus 1 further ancestors. Exits are
 * forwarded only when sendExits is set.
 */
using LinqExtensions;
using UnityEngine;

public sealed class TriggerStay : MonoBehaviour
{
    private float lastTime;

    [SerializeField]
    private ITriggerable[] triggerables = new ITriggerable[0];

    [Range(1, 5)]
    public int propagationDepth = 1;

    public float minActivationInterval;
    public LayerMask ignoreLayers;

    public bool sendExits;

    public void Awake()
    {
        // Without a parent the array stays empty, so every callback does nothing.
        if (transform.parent == null)
        {
            return;
        }

        Setup(transform.parent);
    }

    public void Setup(Transform parent)
    {
        triggerables = transform.parent.GetComponents<ITriggerable>();

        for (int i = 1; i < propagationDepth; i++)
        {
            if (parent.parent != null)
            {
                triggerables = System.Linq.Enumerable.ToArray(triggerables.Union(parent.parent.GetComponents<ITriggerable>()));
                parent = parent.parent;
            }
        }
    }

    public void OnTriggerStay(Collider collider)
    {
        // Builds a bit for the collider's layer. For example, layer 8 gives 256, and the contact
        // is skipped when ignoreLayers has that bit.
        if (((1 << collider.gameObject.layer) & ignoreLayers) != 0)
        {
            return;
        }

        float t = Time.fixedTime;

        // Uses physics time. With minActivationInterval 0.5 and a forward at 2.0, the next forward
        // needs t above 2.5. lastTime is shared by all colliders, so one collider's contact also
        // throttles the others.
        if (t > lastTime + minActivationInterval)
        {
            for (int i = 0; i < triggerables.Length; i++)
            {
                triggerables[i].TriggerEnter(collider, gameObject);
            }

            lastTime = t;
        }
    }

    public void OnTriggerExit(Collider collider)
    {
        if (sendExits)
        {
            for (int i = 0; i < triggerables.Length; i++)
            {
                triggerables[i].TriggerExit(collider, gameObject);
            }
        }
    }
}
