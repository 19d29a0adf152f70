/*
 * Test harness for a projector material and a particle system. Pressing Space resets _Step and
 * _Fade, plays the particles and runs a coroutine that raises _Step from 0 to 1 over stepTime
 * seconds, waits waitBeforeFade seconds, then raises _Fade from 0 to 1 over fadeTime.
 */
using System.Collections;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class SlimeTest : MonoBehaviour
{
    public Projector projector;

    Material mat;

    public float stepTime = 1f;
    public float waitBeforeFade = 1f;
    public float fadeTime = .2f;

    public ParticleSystem particleSys;

    void Start()
    {
        mat = projector.material;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            mat.SetFloat("_Step", 0);
            mat.SetFloat("_Fade", 0);
            particleSys.PlayNonAlloc(true);
            // Pressing Space again while an animation runs starts a second coroutine that writes
            // the same properties.
            StartCoroutine(ShaderAnim());
        }
    }

    IEnumerator ShaderAnim()
    {
        float i = 0f;
        while (i < 1f)
        {
            this.Debug(mat);
            // The last step can overshoot 1; for example, at 0.3 plus a 0.8 step the value written
            // is 1.1.
            i += Time.deltaTime / stepTime;
            mat.SetFloat("_Step", i);
            yield return new WaitForEndOfFrame();
        }
        //wait before fade time 
        i = 0f;
        yield return new WaitForSeconds(waitBeforeFade);

        while (i < 1f)
        {
            this.Debug(mat);
            i += Time.deltaTime / fadeTime;
            mat.SetFloat("_Fade", i);
            yield return new WaitForEndOfFrame();
        }
        yield return null;
    }
}
