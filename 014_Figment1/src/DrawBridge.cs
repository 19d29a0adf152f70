/*
 * Plays the "Open" animation forward or backward whenever state changes, but only once no clip is
 * playing. Activate and Deactivate flip state only on a real change of activated. They are
 * private, so they are reached by name through SendMessage.
 */
using UnityEngine;

public sealed class DrawBridge : MonoBehaviour {
    public bool activated;
    private bool state;
    private bool lastState;
    
    void Start() {
        // Starting lastState opposite to state makes the first idle Update play the clip once.
        lastState = !state;
    }

    void Update() {
        if (!GetComponent<Animation>().isPlaying
            && lastState != state) {
            lastState = state;
            if (activated) {
                // When activated, the clip runs backward from its end.
                GetComponent<Animation>()["Open"].speed = -1;
                GetComponent<Animation>()["Open"].time = GetComponent<Animation>()["Open"].length;
            }
            else {
                GetComponent<Animation>()["Open"].speed = 1;
            }
            GetComponent<Animation>().Play();
        }
    }

    private void Activate() {
        if (activated) {
            return;
        }
        activated = true;
        state = !state;
    }

    private void Deactivate() {
        if (!activated) {
            return;
        }
        activated = false;
        state = !state;
    }
}
