/*
 * On an appear ping without a parameter, fades the screen out, starts an asynchronous save load
 * once the fade finishes, and then polls every update until the load completes before fading back
 * in. loadResult and isFading together stop a second quick load from starting while one is in
 * progress. No state is saved or restored.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class QuickLoadPingable : PingableStateBehaviour
{
        public ScreenFader.Settings fadeSettings;

        private ZaldeLix.Async.AsyncResult<bool> loadResult;

        private bool isFading;

        private void QuickLoad()
        {
                // Ignored while a fade or a load is under way.
                if (loadResult == null & !isFading)
                {
                        isFading = true;
                        // The poll is hooked up before the fade starts. Until FadeOutComplete
                        // assigns loadResult it stays null, so WaitForLoadComplete does nothing
                        // during the fade.
                        ZaldeLix.Utility.Updater.UpdateEvent += WaitForLoadComplete;
                        ScreenFadeManager.ScreenFader.FadeOut(fadeSettings, FadeOutComplete);
                }
        }

        private void FadeOutComplete()
        {
                loadResult = SaveManager.Instance.LoadAsync();
        }

        private void WaitForLoadComplete()
        {
                if (loadResult != null && loadResult.IsCompleted)
                {
                        // Clearing both guards and unhooking the poll lets a later ping start a
                        // new quick load.
                        loadResult = null;
                        isFading = false;
                        ZaldeLix.Utility.Updater.UpdateEvent -= WaitForLoadComplete;
                        ScreenFadeManager.ScreenFader.FadeIn(fadeSettings);
                }
        }

        public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay,
                int index)
        {
                if (parameter.parameterType == PingParameterType.None)
                {
                        base.Ping(sender, parameter, animationDelay, index);
                }
                else
                {
                        // Any parameter type other than None is logged as an error and does
                        // nothing else.
                        LogWrongTypeError(parameter);
                }
        }

        public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
        {
                if (parameter.parameterType == PingParameterType.None)
                {
                        QuickLoad();
                }
                else
                {
                        LogWrongTypeError(parameter);
                }
        }

        /// <summary>
        /// No state to persist; the quick load is a one-off action.
        /// </summary>
        public override void GetState(IWriter writer)
        {
        }

        public override void SetState(IReader reader)
        {
        }
}
