/*
 * A click quits the application. When a fader is set, Quit is passed as the fader's FadeIn
 * completion callback.
 */
using UnityEngine;


public sealed class GameExitMenuComponent : MenuComponent
{
    public CanvasGroupFader fader;

    public override void OnButtonClick()
    {
        base.OnButtonClick();
        Exit();
    }

    public void Exit()
    {
        if (fader != null) {
            fader.FadeIn(Application.Quit);
        }
        else {
            Application.Quit();
        }
    }
}
