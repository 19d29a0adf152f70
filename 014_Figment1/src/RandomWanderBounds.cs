/*
 * Picks random points on a horizontal rectangle of the given size, centered on this object, and
 * draws that rectangle as editor gizmos. The random source is seeded on Awake, so
 * GetRandomPosition needs Awake to have run.
 */
using UnityEngine;

public sealed class RandomWanderBounds : MonoBehaviour {
    public Vector2 size;
    public int randomSeed;
    
    private Transform cachedTransform;
    private Vector3 backLeft;
    private Vector3 frontLeft;
    private Vector3 backRight;
    private Vector3 frontRight;
    private System.Random random;

    public Transform CachedTransform {
        get {
            if (cachedTransform == null) cachedTransform = transform;
            return cachedTransform;
        }
    }

    private void Awake() {
        // A seed of zero means an unseeded generator; any other value repeats the same sequence of
        // positions each run.
        if (randomSeed == 0) {
            random = new System.Random();
        } else {
            random = new System.Random(randomSeed);
        }
    }

    private float RandomFloat(float minInclusive, float maxInclusive)
    {
        // The 1L makes the divisor a long, 2^31, which avoids int overflow; since Next never
        // returns int.MaxValue, the quotient is below 1.
        float value = random.Next() / (float)(int.MaxValue + 1L); // ensures [0, 1) i.e. like python/LUA    
        float diff = maxInclusive - minInclusive;
        return minInclusive + value * diff;
    }
    
    public Vector3 GetRandomPosition() {
        // Each axis is drawn from minus to plus size and then halved; for example, size.x 10 gives
        // x offsets in [-5, 5).
        var bounds = new Vector3(RandomFloat(-size.x, size.x), 0f, RandomFloat(-size.y, size.y)) * 0.5f;

        return CachedTransform.position + bounds;
    }

    private void OnDrawGizmos() {
        // The corners are the position plus or minus half the size on x and z, the same area that
        // GetRandomPosition samples.
        Vector3 tempSize = new Vector3(size.x * 0.5f, 0, size.y * 0.5f);
        
        frontRight = CachedTransform.position + Vector3.Scale(tempSize, new Vector3(1, 1, 1));
        frontLeft = CachedTransform.position + Vector3.Scale(tempSize, new Vector3(-1, 1, 1));
        backRight = CachedTransform.position + Vector3.Scale(tempSize, new Vector3(1, 1, -1));
        backLeft = CachedTransform.position + Vector3.Scale(tempSize, new Vector3(-1, 1, -1));

        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(frontRight, 0.2f);
        Gizmos.DrawSphere(frontLeft, 0.2f);
        Gizmos.DrawSphere(backRight, 0.2f);
        Gizmos.DrawSphere(backLeft, 0.2f);

        Gizmos.color = Color.green;
        Gizmos.DrawLine(frontRight, frontLeft);
        Gizmos.DrawLine(backRight, backLeft);
        Gizmos.DrawLine(backRight, frontRight);
        Gizmos.DrawLine(backLeft, frontLeft);
    }

}
