/*
 * Moves a firefly's base position (`cachedPos`) along `direction` and adds a Perlin-noise flutter
 * (`pPos`) shaped by `movementCurve`. After the controller moves it, the base is rebuilt by
 * removing the current flutter.
 */
using UnityEngine;

public sealed class ParallaxFirefly : ParallaxObject
{
    public bool useRandomDirection = true;
    public AnimationCurve movementCurve;
    public float flutterScale = .1f;
    public float flutterSpeed = 1f;

    Vector3 cachedPos;
    Vector3 pPos;
    const float tau = 2 * Mathf.PI;

    public override void Start()
    {
        if (useRandomDirection)
        {
            // A random XY direction whose length lies between 0.5 and 1, replacing the inspector
            // value.
            direction = Vector3.Normalize(new Vector3(Random.value - .5f, Random.value - .5f, 0f)) * Mathf.Lerp(.5f, 1f, Random.value);
        }

        cachedPos = transform.localPosition;
        base.Start();
    }

    public override void Move()
    {
        cachedPos += direction * Time.deltaTime * speed * (1f + animationOffset * 0.1f);
        // The offset × 300 shifts each firefly to its own stretch of noise, so they do not flutter
        // in step.
        pPos = GetPerlinPos(Time.time * (1 + animationOffset * 0.1f) + animationOffset * 300f);

        transform.localPosition = cachedPos + pPos;
    }

    Vector3 GetPerlinPos(float time)
    {
        // Noise in [0, 1] times tau gives 0 to 2π as the curve input on each axis. The result is
        // scaled by `flutterScale`.
        return new Vector3(movementCurve.Evaluate(Mathf.PerlinNoise(time * flutterSpeed, 0f) * tau) * flutterScale, movementCurve.Evaluate(Mathf.PerlinNoise(0f, time * flutterSpeed) * tau) * flutterScale);
    }
    public override void GotKilled()
    {
        base.GotKilled();
        // The transform was just repositioned, so the flutter is subtracted to keep the next frame
        // from jumping by `pPos`.
        cachedPos = transform.localPosition - pPos;
    }
    public override void ParentGotSet()
    {
        base.ParentGotSet();
        cachedPos = transform.localPosition - pPos;
    }
}
