/*
 * Offsets the object from the world position it had at Start by three curves sampled over scaled
 * time, with each axis evaluated independently and multiplied by scale.
 */
using UnityEngine;

public sealed class PositionCurve : MonoBehaviour
{
    public AnimationCurve xTranslation;
    public AnimationCurve yTranslation;
    public AnimationCurve zTranslation;
    public float scale = 1;
    public float timeScale = 1;
    public float timeOffset = 0;
    public bool useRandomTimeOffset = false;

    private Vector3 origPos;
    private float randTime;

    private void Start()
    {
        origPos = transform.position;
        if(useRandomTimeOffset)
        {
            randTime = Random.value;
        }
    }
    private void Update()
    {
        // The random offset, when enabled, is a fixed 0 to 1 value picked in Start; for example
        // time 3, timeOffset 0.5, randTime 0.2 and timeScale 2 give t = 7.4.
        float t = (Time.time + timeOffset + randTime) * timeScale;

        transform.position = new Vector3(origPos.x + xTranslation.Evaluate(t) * scale, origPos.y + yTranslation.Evaluate(t) * scale, origPos.z + zTranslation.Evaluate(t) * scale);
    }
}
