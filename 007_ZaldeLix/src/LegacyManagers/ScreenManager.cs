/*
 * Polls the screen size every frame from a single global manager and raises OnScreenSizeChanged
 * with the new width and height when either differs from the last recorded pair. Initialize stores
 * the starting size so no event fires for it. Subscribers attach through a static event whose add
 * creates the manager if needed.
 */
using ZaldeLix.Utility;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZaldeLix.LegacyManagers
{
    public class ScreenManager : Manager
    {
        #region Instance

        private static ScreenManager instance;

        public static ScreenManager Instance => EnsureExistence(instance);
        public static bool HasInstance => instance != null;

        protected override Manager StaticInstance
        {
            get => instance;
            set => instance = value as ScreenManager;
        }

        protected override ManagerEnvironmentType EnvironmentType => ManagerEnvironmentType.Global;

        #endregion

        #region Events

        private SafeAction<int, int> onScreenSizeChanged = new SafeAction<int, int>();

        public static event Action<int, int> OnScreenSizeChanged
        {
            add { Instance.onScreenSizeChanged.Subscribe(value); }
            remove
            {
                // Checked first so that unsubscribing when no manager is cached does not spawn a
                // new one through Instance.
                if(HasInstance)
                {
                    Instance.onScreenSizeChanged.Unsubscribe(value);
                }
            }
        }

        #endregion

        #region Fields

        private int screenWidth;
        private int screenHeight;

        #endregion

        #region MonoBehaviour Functions

        private void OnDestroy()
        {
            // Drops all handlers so subscribers are not held after the manager is destroyed.
            onScreenSizeChanged.Clear();
        }

        private void Update()
        {
            // Fields update before the invoke. For example, going from 1920x1080 to 1280x720
            // stores 1280 and 720, so handlers receive (1280, 720), and the next frame sees no
            // difference.
            if(Screen.width != screenWidth || Screen.height != screenHeight)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;

                InvokeScreenSizeChanged();
            }
        }

        #endregion

        #region Manager Implementation

        protected override void Initialize()
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }

        #endregion

        #region Event Invocation

        private void InvokeScreenSizeChanged()
        {
            onScreenSizeChanged.Invoke(screenWidth, screenHeight);
        }

        #endregion
    }
}
