/*
 * Exposes a PushSphere's normalized radius as T.
 */
using UnityEngine;

public sealed class PushSphereRadiusInterpolatee : MonoBehaviour, ITInterpolatee {
    public PushSphere pushSphere;

    void OnValidate() {
        // OnValidate fills in the reference in the editor whenever it is empty, not only on Reset.
        if(pushSphere == null) {
            pushSphere = GetComponent<PushSphere>();
        }
    }

    public float T { // Implicitly clamped in PushSphere
        get { return pushSphere.NormalizedRadius; } 
        set { pushSphere.NormalizedRadius = value; }
    }
}
