/*
 * Plays a looping blink on a skinned mesh. A coroutine started in Start runs blinkCurve over the
 * chosen blend shapes, with curve time going from 0 to 1 at blinkSpeed per second. It then waits a
 * randomised interval before the next blink. Curve values are multiplied by 100 to fill the 0–100
 * weight range.
 */
using System.Collections;
using UnityEngine;

public sealed class BlendShapeBlink : MonoBehaviour
{
    #region Fields

    public float randomTime;
    public float timeBetweenBlinks = 2f;
    public float blinkSpeed = 1f;
    public int[] blendshapes = new int[1];
    public AnimationCurve blinkCurve;

    private float _timeBetweenBlinks;

    private SkinnedMeshRenderer thisRenderer;

    #endregion Fields

    #region Functions

    // Use this for initialization
    void Start()
    {
        thisRenderer = transform.GetComponent<SkinnedMeshRenderer>();
        _timeBetweenBlinks = timeBetweenBlinks;
        StartCoroutine(Blink());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator Blink()
    {
        while (true)
        {
            // The random term spans ±randomTime/2; with timeBetweenBlinks 2 and randomTime 1, the
            // wait falls between 1.5 and 2.5 seconds.
            _timeBetweenBlinks = timeBetweenBlinks + (Random.value - 0.5f) * randomTime;
            float timer = 0;
            while (timer < 1f)
            {
                float value = blinkCurve.Evaluate(timer) * 100;

                // An empty array drives blend shape 0 instead.
                if (blendshapes.Length == 0)
                {
                    thisRenderer.SetBlendShapeWeight(0,
                    value);
                }
                else
                {
                    foreach (int bs in blendshapes)
                    {
                        thisRenderer.SetBlendShapeWeight(bs,
                        value);
                    }
                }

                yield return null;
                // At blinkSpeed 2 a blink lasts about half a second.
                timer += Time.deltaTime * blinkSpeed;
            }

            foreach (int bs in blendshapes)
            {
                thisRenderer.SetBlendShapeWeight(bs,
                blinkCurve.Evaluate(0) * 100);
            }
            // A large randomTime can make the interval negative, and the clamp turns that into no
            // wait.
            yield return new WaitForSeconds(Mathf.Clamp(_timeBetweenBlinks, 0, float.MaxValue));
        }
    }
    #endregion Functions
}
