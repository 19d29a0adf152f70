/*
 * Drops a raindrop along its local down axis at speed × (1 + offset). When `move` is false, the
 * next kill parks it until `RainController` clears `parked`.
 */
using UnityEngine;

public sealed class ParallaxRainDrop : ParallaxObject
{
    public bool move = true;

    public override void Start()
    {
        base.Start();
    }

    public override void Move()
    {
        transform.localPosition -= transform.up * Time.deltaTime * speed * (1 + animationOffset);
    }


    public override void GotKilled()
    {
        base.GotKilled();

        if (!move)
        {
            parked = true;
        }
    }

}
