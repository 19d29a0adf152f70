/*
 * While activated, grows the cloud's scale toward size on every axis; otherwise shrinks it to
 * zero, at 2 units per second either way. Activate and Deactivate, reached through SendMessage,
 * also enable or disable the collider.
 */
using UnityEngine;

public sealed class GasCloud : MonoBehaviour {
    public float size = 2;
    public bool activated;
    
    private Vector3 small = new Vector3(0, 0, 0);
    private Vector3 big = new Vector3(1, 1, 1);
    private float speed = 2;
    private float sinus = 1;
    private Vector3 sinVec = new Vector3(0, 0, 0);
    private void Start() {
        GetComponent<Animation>()["Cloud"].speed = 0.25f;
        big *= size;
    }
    private void Update() {
        float step;

        if (activated) {
            // Adds a wobble of up to 0.1 on each axis, so size 2 gives a target swinging between
            // 1.9 and 2.1.
            sinus = Mathf.Sin(Time.time * 3) * 0.1f;
            sinVec.x = sinus;
            sinVec.y = sinus;
            sinVec.z = sinus;

            step = speed * Time.deltaTime;
            transform.localScale = Vector3.MoveTowards(transform.localScale, (big + sinVec), step);
        } else {
            step = speed * Time.deltaTime;
            transform.localScale = Vector3.MoveTowards(transform.localScale, small, step);
        }
    }
    private void Activate() {
        activated = true;
        GetComponent<Collider>().enabled = true;
    }
    private void Deactivate() {
        activated = false;
        GetComponent<Collider>().enabled = false;
    }
}
