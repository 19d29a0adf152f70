/*
 * Spawns a tooth rigidbody at this position every frequency seconds, with a random rotation, a
 * downward velocity of fallSpeed and a random spin. It also draws a yellow marker gizmo, which is
 * red and larger when selected.
 */
using UnityEngine;

public sealed class FallingTeethSpawner : MonoBehaviour {
    public Rigidbody toothPrefab;
    public float frequency = 1f;
    public float fallSpeed = 5;
    public float offset;

    private float rest;
    private float timer;

    private Color col;
    private Color colSelect;

    // Use this for initialization
    void Start () {
        // A negative start delays the first spawn: offset 0.5 with frequency 1 spawns first at 1.5
        // seconds.
        timer = -offset;
    }

    // Update is called once per frame
    void Update () {
        timer += Time.deltaTime;
        if (timer >= frequency) {
            // Carrying the overshoot forward keeps the average interval at frequency. At most one
            // tooth spawns per frame.
            rest = timer - frequency;
            timer = rest;

            Rigidbody newTooth = Instantiate(toothPrefab, transform.position, Random.rotation);
            newTooth.velocity = new Vector3(0, -fallSpeed, 0);
            newTooth.AddRelativeTorque(new Vector3(Random.value, Random.value, Random.value)*10f);
        }
    }

    void OnDrawGizmos() {
        col = Color.yellow;
        col.a = 0.5f;
        Gizmos.color = col;
        Gizmos.DrawSphere(transform.position, 0.25f);
    }

    void OnDrawGizmosSelected() {
        colSelect = Color.red;
        colSelect.a = 0.5f;
        Gizmos.color = colSelect;
        Gizmos.DrawSphere(transform.position, 0.35f);
    }
}
