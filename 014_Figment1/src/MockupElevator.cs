/*
 * While activated, moves between the start position and travelHeight above it at speed, pausing
 * waitTime seconds at each end. Activate and Deactivate are reached through SendMessage.
 */
using UnityEngine;

public sealed class MockupElevator : MonoBehaviour {
    public bool activated;
    public float travelHeight = 10f;
    public float waitTime = 5f;
    public float speed = 1f;
    
    private Vector3 point1;
    private Vector3 point2;
    private Vector3 target;
    private float waitedTime;

    void Start() {
        point1 = transform.position;
        point2 = transform.position + new Vector3(0, travelHeight, 0);
        target = point2;
    }

    private void FixedUpdate() {
        if (activated) {
            // waitedTime resets each time the elevator sits on its target, so it also waits
            // waitTime before its first move up.
            waitedTime += Time.deltaTime;

            // Unity's Vector3 == is an approximate comparison, and MoveTowards lands exactly on
            // target, so arrival is detected.
            if (transform.position == target) {
                waitedTime = 0;
                if (transform.position == point1) {
                    target = point2;
                }
                if (transform.position == point2) {
                    target = point1;
                }
            }

            float step = speed * Time.deltaTime;

            if (waitedTime > waitTime) {
                transform.position = Vector3.MoveTowards(transform.position, target, step);
            }
        }
    }

    private void Activate() {
        activated = true;
    }

    private void Deactivate() {
        activated = false;
    }
}
