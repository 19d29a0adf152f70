/*
 * Plays the `sounds` entries in order as audio clips, each paired with a blend-shape morph that
 * rises and falls over the clip's duration, plus an optional particle burst. `PlayMusic` walks the
 * array, waiting each entry's delay before starting `PlaySound` for it. `PlaySound` runs as its
 * own coroutine and drives the `SkinnedMeshRenderer` cached in `Start`. `isPlaying` keeps runs
 * started from `Start` or a mouse click from overlapping. With `looping` set, each finished run
 * starts the next.
 */
using ZaldeLix.Utility;
using System.Collections;
using UnityEngine;

public class MorphAndSound : MonoBehaviour
{
    public bool playOnAwake = false;
    public bool looping = false;
    public Sounds[] sounds;
    public bool mouseDebug = false;
    public float timeBetween = 1f;

    private bool isPlaying = false;
    private SkinnedMeshRenderer skinRenderer;

    void Start()
    {
        skinRenderer = transform.GetComponent<SkinnedMeshRenderer>();
        if (playOnAwake)
        {
            StartCoroutine("PlayMusic");
        }
    }
    void OnMouseDown()
    {
        if (mouseDebug)
        {
            StartCoroutine("PlayMusic");
        }
    }

    IEnumerator PlayMusic()
    {
        // A start request made while a run is active, such as a click during playback, returns at
        // once instead of running a second sequence.
        if (isPlaying)
        {
            yield break;
        }

        isPlaying = true;

        for (int i = 0; i < sounds.Length; i++)
        {
            yield return new WaitForSeconds(sounds[i].delay);
            StartCoroutine("PlaySound", i);
            // The next entry waits out this one's duration plus `timeBetween`. For example, a
            // duration of 2 and `timeBetween` of 1 waits 3 seconds, then the next entry's delay.
            yield return new WaitForSeconds(timeBetween + sounds[i].duration);
        }

        isPlaying = false;

        yield return null;

        // Restarts a frame after isPlaying is cleared, so the new run passes the guard.
        if (looping)
        {
            StartCoroutine("PlayMusic");
        }
    }

    IEnumerator PlaySound(int index)
    {
        // All entries share the one `AudioSource` on this object, so setting a new clip replaces
        // whatever was playing.
        GetComponent<AudioSource>().clip = sounds[index].audio;
        GetComponent<AudioSource>().Play();

        if (sounds[index].particleSystem != null)
        {
            ParticleSystemHelper.PlayNonAlloc(sounds[index].particleSystem);
        }

        // The first half of the duration ramps the weight from 0 toward 100 as 100 × (i /
        // duration) × 2. With duration 2, i = 0.5 gives 50 and i = 1 would reach 100.
        for (float i = 0f; i < sounds[index].duration / 2f; i += Time.deltaTime)
        {
            skinRenderer.SetBlendShapeWeight(sounds[index].blendIndex, 100 * (i / (sounds[index].duration > 0f ? sounds[index].duration : 0.1f)) * 2);
            yield return new WaitForSeconds(Time.deltaTime);
        }

        // The second half lerps the weight from 100 back toward 0 with the same time scale.
        for (float i = 0f; i < sounds[index].duration / 2f; i += Time.deltaTime)
        {
            skinRenderer.SetBlendShapeWeight(sounds[index].blendIndex, Mathf.Lerp(100, 0, i / (sounds[index].duration > 0f ? sounds[index].duration : 0.1f) * 2));
            yield return new WaitForSeconds(Time.deltaTime);
        }

        // Both loops stop just short of their end value, so the weight is set to exactly 0 here.
        skinRenderer.SetBlendShapeWeight(sounds[index].blendIndex, 0);
        yield return null;
    }
}
