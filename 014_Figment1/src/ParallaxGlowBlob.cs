/*
 * Moves a glow blob along the direction captured at `Start`. The two steps net out to half speed:
 * 0.5 × speed × (1 + offset × 0.1) per second.
 */
using UnityEngine;

public sealed class ParallaxGlowBlob : ParallaxObject
{
    Vector3 _direction;

    public override void Start()
    {
        base.Start();
        _direction = direction;
    }

    public override void Move()
    {
        transform.localPosition += _direction * Time.deltaTime * speed * (1f + animationOffset * 0.1f);
        transform.localPosition -= _direction * Time.deltaTime * speed * .5f * (1f + animationOffset * 0.1f);
    }
}
