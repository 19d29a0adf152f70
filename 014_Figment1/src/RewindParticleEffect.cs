using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class RewindParticleEffect : MonoBehaviour, IPoolable
{
    public AnimationCurve particleTimeCurve;
    public ParticleSystem particleSystem;
    public Transform blobShadow;
    public float shadowMoveAmount = 1f;

    private bool isAnimating = false;
    private float curveHeight;
    private float animationLength = 10f;

    private Vector3 shadowStartPos;
    private Vector3 shadowEndPos;
    



    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.I) && !isAnimating)
        {
            Allocate();
        }
    }

    IEnumerator AnimateParticles()
    {

        isAnimating = true;

        for(float time = 0; time < animationLength; time += Time.deltaTime)
        {
            // The curve, not real time, decides how far the particles are simulated each frame.
            ParticleSystemHelper.SimulateNonAlloc(particleSystem, particleTimeCurve.Evaluate(Mathf.Min(animationLength, time)));
            // Shadow progress is the curve value divided by the curve's largest key value. With a
            // max of 4 and a value of 2, the shadow sits halfway down.
            blobShadow.position = Vector3.Lerp(shadowStartPos, shadowEndPos, particleTimeCurve.Evaluate(time) / curveHeight);
            yield return null;
        }


       

        isAnimating = false;
        yield return null;
    }

    public void Allocate()
    {
        curveHeight = GetMaxValueCurve(particleTimeCurve);

        shadowStartPos = blobShadow.position;
        shadowEndPos = shadowStartPos - Vector3Utility.up * shadowMoveAmount;

        // A fixed seed makes each replay produce the same particles.
        particleSystem.randomSeed = 1;
        SetHeightColor();

        StartCoroutine(AnimateParticles());
        // `StartCoroutine` runs the first step immediately, so that step compares against the
        // previous length; later steps use the last key's time.
        animationLength = particleTimeCurve.keys[particleTimeCurve.length - 1].time;
    }

    public void Free()
    {
    }

    void SetHeightColor()
    {
        // Height sets the red channel; y = 50 gives 0.5.
        particleSystem.startColor = new Color(transform.position.y * .01f, 0, 0);
    }

    /// <summary>
    /// Largest key value in the curve, never below 0; values between keys are not considered.
    /// </summary>
    float GetMaxValueCurve(AnimationCurve c)
    {
        float max = 0;

        foreach(Keyframe k in c.keys)
        {
            if(k.value > max){max = k.value;}
        }
        return max;
    }


}
