/*
 * Drifts a cloud along the direction copied at `Start`, at `speed` scaled by 1 plus its random
 * offset.
 */
using UnityEngine;

public sealed class ParallaxCloud : ParallaxObject
{
    private Vector3 _direction;

    public override void Start()
    {
        base.Start();
        _direction = direction;
    }

    public override void Move()
    {
        transform.localPosition += _direction * Time.deltaTime * speed * (1f + animationOffset);
    }
}
