/*
 * Maps T directly onto a PositionCopy's xzInfluence, reading and writing it with no conversion.
 */
using UnityEngine;

public sealed class PositionCopyInterpolatee : MonoBehaviour, ITInterpolatee {
    public PositionCopy positionCopy;

    void Reset() {
        positionCopy = GetComponent<PositionCopy>();
    }

    public float T {
        get { return positionCopy.xzInfluence; } 
        set { positionCopy.xzInfluence = value; }
    }
}
