/*
 * Rocks a feather between -50 and 50 degrees about z with a sine of its offset time, while moving
 * it in world space along `direction`.
 */
using UnityEngine;

public sealed class ParallaxFeather : ParallaxObject
{
    float rotateSpeed = 1.5f;
    float sinTime;
    
    public override void Start()
    {
        base.Start();
    }
    public override void Move()
    {
        sinTime = Mathf.Sin(myTime * rotateSpeed);
        transform.eulerAngles = new Vector3(0f, 0f, Mathf.Lerp(-50f, 50f, sinTime * 0.5f + 0.5f));
        transform.position += direction * Time.deltaTime * speed * (1f + animationOffset * 0.1f);
    }
}
