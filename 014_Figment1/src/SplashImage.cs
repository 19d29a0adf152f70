/*
 * Plays one timed splash image. Activate shows it at zero alpha, waits FADEIN_WAIT seconds before
 * fading in, and holds for holdTime after the fade-in ends. It then fades out and hands the stored
 * callback to the fader.
 */
using System;
using UnityEngine;

public class SplashImage : MonoBehaviour
{
    private const int FADEIN_WAIT = 1;
    public float holdTime = .5f;

    public CanvasGroup canvasGroup;

    public CanvasGroupFader fader;

    private Action callback;

    /// <summary>
    /// A null timestamp means no pending phase; each is cleared when acted on so that phase fires
    /// only once.
    /// </summary>
    private float? fadeInT = null;
    private float? holdT = null;

    private void Start () {
        canvasGroup.alpha = 0f;
    }

    private void Update () {
        HandleFadeIn();
        HandleHold();
    }

    private void HandleFadeIn () {
        if(fadeInT.HasValue && Time.time > fadeInT.Value + FADEIN_WAIT) {
            fadeInT = null;
            FadeIn();
        }
    }
    private void HandleHold () {
        if(holdT.HasValue && Time.time > holdT.Value + holdTime) {
            holdT = null;
            FadeOut();
        }
    }

    public void Activate (Action callback) {
        canvasGroup.alpha = 0f;
        gameObject.SetActive(true);
        this.callback = callback;
        this.fadeInT = Time.time;
    }

    private void FadeIn () {
        fader.FadeIn(OnFadeInComplete);
    }

    private void OnFadeInComplete () { 
        holdT = Time.time;
    }

    private void FadeOut () {
        fader.FadeOut(callback);
    }
}
