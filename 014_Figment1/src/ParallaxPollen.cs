/*
 * Sways pollen between -25 and 25 degrees about z and moves it forward by `sinTime` and back by
 * half of (1 − `sinTime`). At `sinTime` 1 it goes forward at full speed, at 0 back at half speed,
 * and at 0.5 forward at a quarter.
 */
using UnityEngine;

public sealed class ParallaxPollen : ParallaxObject
{
    float rotateSpeed = 1f;
    float sinTime;
    private Vector3 _direction;

    public override void Start()
    {
        base.Start();
        _direction = direction;
    }

    public override void Move()
    {
        sinTime = Mathf.Sin(myTime * rotateSpeed + animationOffset) * .5f + .5f;
        transform.eulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-25f, 25f, sinTime));
        transform.localPosition += _direction * Time.deltaTime * speed * sinTime * (1f + animationOffset * 0.1f);
        transform.localPosition -= _direction * Time.deltaTime * speed * (1f - sinTime) * .5f * (1f + animationOffset * 0.1f);
    }
}
