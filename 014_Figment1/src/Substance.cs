/*
 * Attaches a SubstanceType value to a GameObject for other components.
 */
using UnityEngine;

public sealed class Substance : MonoBehaviour 
{
    public SubstanceType substance;
}
