/*
 * Plays a one-shot shader animation on this object's material. A coroutine steps a normalized time
 * from 0 to 1, adding a curve value to the scroll vector's w component and taking the colour's
 * alpha from a second curve. Both changes start from values captured in Awake.
 */
using ZaldeLix.Utility;
using System.Collections;
using UnityEngine;

public class SlashEffect : MonoBehaviour
{
    public AnimationCurve scrollCurve;
    public float speed = 1f;

    public string scrollName = "_MainTex_ST";

    public AnimationCurve alphaCurve;
    public string alphaName = "_Color";

    Material mat;

    int scrollVar;
    int alphaVar;

    Vector4 origScrollVector;
    Color origAlphaColor;

    // Use this for initialization
    void Awake()
    {
        // Renderer.material gives this renderer its own material instance, so the effect does not
        // change other objects that share the material.
        mat = GetComponent<MeshRenderer>().material;

        scrollVar = Shader.PropertyToID(scrollName);
        alphaVar = Shader.PropertyToID(alphaName);

        // The originals are captured once, so each frame's offset is applied to the starting
        // vector rather than added up.
        origScrollVector = mat.GetVector(scrollVar);
        origAlphaColor = mat.GetColor(alphaVar);
    }

    [InspectorButton]
    public void StartEffect()
    {
        if (Application.isPlaying)
            StartCoroutine(Animate());
    }

    IEnumerator Animate()
    {
        // At speed 1 the loop lasts about one second, and at speed 2 about half a second.
        for (float i = 0; i < 1f; i += Time.deltaTime * speed)
        {
            mat.SetVector(scrollVar, GetScrollVector(i));
            mat.SetColor(alphaVar, GetAlphaColor(i));

            yield return null;
        }

        // The loop exits before i reaches 1, so the end values are applied explicitly at t = 1.
        mat.SetVector(scrollVar, GetScrollVector(1));
        mat.SetColor(alphaVar, GetAlphaColor(1));
    }

    Vector4 GetScrollVector(float t)
    {
        float scrollOffset = scrollCurve.Evaluate(t);
        return new Vector4(origScrollVector.x, origScrollVector.y, origScrollVector.z, origScrollVector.w + scrollOffset);
    }

    Color GetAlphaColor(float t)
    {
        float alpha = alphaCurve.Evaluate(t);
        return new Color(origAlphaColor.r, origAlphaColor.g, origAlphaColor.b, alpha);
    }
}
