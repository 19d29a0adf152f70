using UnityEngine;

public sealed class JumpingWorms : MonoBehaviour {
    // settings
    public Transform[] targets;
    public bool jump;
    public Vector3 burrowDepth = new Vector3(0, -1, 0); // transform
    public float jumpSpeed = 1.5f;
    public float jumpHeight = 10f;
    public float jumpDistance = 10f;
    // privates
    private int currentTarget;
    private float arcLerp;
    private Transform player;
    private float sqrJumpDist;

	void Start () {
        // position at target0
        transform.position = targets[0].position + burrowDepth;

        player = GlobalVars.player;

        sqrJumpDist = jumpDistance * jumpDistance;
	}

	void Update ()
    {
        if (!player) {
            return;
        }


        if (!jump) {
            // distance check
            if ((transform.position - player.position).sqrMagnitude < sqrJumpDist) {
                jump = true;
            }
        }

        // do the arc jump ;)
        if (jump) {
            // At the last target the worm stops for good.
            if (currentTarget == (targets.Length - 1)) {
                jump = false;
                return;
            }

            // One hop takes 1/jumpSpeed seconds, for example about 0.67 s at 1.5.
            arcLerp += Time.deltaTime * jumpSpeed;

            if (arcLerp > 1.0f) {
                arcLerp = 1.0f;
            }

            transform.position = GetQuadraticCoordinates(arcLerp, targets[currentTarget].position, targets[currentTarget + 1].position, jumpHeight);
            transform.position += burrowDepth;
            // Faces a point 0.1 further along the arc. Near the end this samples t above 1, past
            // the landing point.
            transform.LookAt(GetQuadraticCoordinates(arcLerp + 0.1f, targets[currentTarget].position, targets[currentTarget + 1].position, jumpHeight) + burrowDepth);

            // next
            if (arcLerp >= 1.0f) {
                jump = false;
                currentTarget++;
                arcLerp = 0.0f;
            }
        }
    }

    /// <summary>
    /// Get the arc coordinates
    /// </summary>
    /// <param name="t">time between 0 and 1 (start to end)</param>
    /// <param name="p0">the start Vector3</param>
    /// <param name="p1">the end Vector3</param>
    /// <param name="h">height of the arc</param>
    /// <returns>the arc target</returns>
    private Vector3 GetQuadraticCoordinates(float t, Vector3 p0, Vector3 p1, float h) {
        // mid
        Vector3 a = (p0 + p1) / 2;
        // offset up
        a.y = p1.y + h;
        // lerp interpolation magic
        return ((Mathf.Pow((1 - t), 2) * p0) + (2 * t * (1 - t) * a) + (Mathf.Pow(t, 2) * p1));
    }
}
