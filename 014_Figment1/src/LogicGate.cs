/*
 * Evaluates a two-input gate from the fields a and b, which LogicGateInput children set, and sends
 * "Activate" or "Deactivate" to target by SendMessage. Update recomputes only when an input
 * differs from its last seen value, and messages target only when the output flips. The output
 * LineRenderer turns green or red to show the result.
 */
using UnityEngine;

public sealed class LogicGate : MonoBehaviour {
    private LineRenderer outputLine;
    public GateType gateType = GateType.AND;
    public GameObject target;
    public Transform inputTransformA;
    public Transform inputTransformB;
    public Transform outputTransform;
    public bool a;
    public bool b;
    public bool activated;


    private bool lastA;
    private bool lastB;
    private bool lastState;

    public enum GateType {
        AND = 1, OR, NOT, NAND, NOR, XOR, XNOR
    };

    // Use this for initialization
    void Start () {
        // Requires a child named "LineRendererOutPut" that has a LineRenderer.
        outputLine = transform.Find("LineRendererOutPut").GetComponent<LineRenderer>();
        if (target) {
            outputLine.SetPosition(0, outputTransform.position);
            // The line ends one unit above the target's position.
            outputLine.SetPosition(1, target.transform.position + new Vector3(0,1,0));
        }

        lastB = !a;
        // Setting lastB opposite to b makes the first Update evaluate the gate.
        lastB = !b;
        // lastState starts opposite to the inspector's activated. The first evaluation therefore
        // messages target when its result equals that value, and stays silent when it differs.
        lastState = !activated;
    }
	
	// Update is called once per frame
	void Update () {

        // if input changed
        if (lastA != a || lastB != b) {

            activated = Gate(a, b, gateType);

            // if state changed
            if (lastState != activated) {
                ActivateDeactivate();
                lastState = activated;
            }

            lastA = a;
            lastB = b;

            if (activated) {
                SetLineColors(Color.green, Color.green);
            } else {
                SetLineColors(Color.red, Color.red);
            }
        }
    }

    /// <summary>
    /// NOT uses only a, and values outside the enum evaluate to false.
    /// </summary>
    private bool Gate(bool a, bool b, GateType gateType) {
        switch (gateType) {
            case GateType.AND:
                return (a && b);
            case GateType.OR:
                return (a || b);
            case GateType.NOT:
                return (!a);
            case GateType.NAND:
                return !(a && b);
            case GateType.NOR:
                return !(a || b);
            case GateType.XOR:
                return (a ^ b);
            case GateType.XNOR:
                return (a == b);
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// enable / disable target
    /// </summary>
    private void ActivateDeactivate() {
        if (!target) {
            return;
        }
        if (activated) {
            // SendMessage calls every method named Activate on target's components, private ones
            // included.
            target.SendMessage("Activate");
        } else {
            target.SendMessage("Deactivate");
        }
    }

    private void SetLineColors(Color color1, Color color2) {
        outputLine.SetColors(color1, color1);
    }
}
