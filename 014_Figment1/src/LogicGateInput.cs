/*
 * Passes its activated flag into the parent LogicGate, and only when the flag changes. The flag is
 * set through SendMessage to Activate or Deactivate. It goes to a when this object is named
 * "InputA", otherwise to b.
 */
using UnityEngine;

public sealed class LogicGateInput : MonoBehaviour {
    public bool activated;
    private LogicGate logicGate;
    private bool lastState;

    void Start () {
        // The opposite start value pushes the initial flag to the gate on the first Update.
        lastState = !activated;
        logicGate = transform.parent.GetComponent<LogicGate>();
    }

    void Update () {
        if (!logicGate) { return;}
        
        if (activated != lastState) {
            if (transform.name == "InputA") {
                logicGate.a = activated;
            } else {
                logicGate.b = activated;
            }
            lastState = activated;
        }
    }

    private void Activate() {
        activated = true;
    }

    private void Deactivate() {
        activated = false;
    }
}
