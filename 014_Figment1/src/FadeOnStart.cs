/*
 * Makes the fader's canvas group fully opaque at Start and waits until CanAdvance is true. It then
 * waits 16 more frame ends before fading out, and DoneFading turns true in the fade's completion
 * callback.
 */
using System.Collections;
using UnityEngine;

internal sealed class FadeOnStart : MonoBehaviour
{
    public bool DoneFading { get; private set; }

    public bool canAdvance;
    public bool CanAdvance {
        get { return canAdvance; }
        set { canAdvance = value; }
    }

    public CanvasGroupFader fader;

    void Start()
    {
        fader.canvasGroup.alpha = 1;
        StartCoroutine(FadeOut());
    }

    void Reset()
    {
        canAdvance = false;
        fader = null;
    }

    IEnumerator FadeOut()
    {
        while (!CanAdvance) {
            yield return new WaitForEndOfFrame();
        }

        for (int i = 0; i < 16; i++) {
            yield return new WaitForEndOfFrame();
        }

        fader.FadeOut(() => {
            DoneFading = true;
        });
    }
}
