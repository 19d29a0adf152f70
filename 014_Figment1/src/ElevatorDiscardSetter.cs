/*
 * Gives the first Renderer on this object or its children a height through the _DiscardHeight
 * material float. The height is taken from discardHeight if set and otherwise from this object's
 * own position.
 */
using UnityEngine;

public sealed class ElevatorDiscardSetter : MonoBehaviour
{
    public Transform discardHeight;

    private void Awake()
    {
        float height = 0;
        if (discardHeight != null)
        {
            height = discardHeight.position.y;
        }
        else
        {
            height = transform.position.y;
        }

        // Renderer.material gives this renderer its own material instance, so other renderers
        // sharing the material are unaffected.
        GetComponentInChildren<Renderer>().material.SetFloat("_DiscardHeight", height);
    }
}
