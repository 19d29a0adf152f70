/*
 * Shows the localized name of the scene behind the queued entry point and hides itself when no
 * entry point is queued. On click it fades the screen out, then loads either the entry point or
 * the scene mapping it resolved, through the load screen, passing ShouldSave.
 */
using TMPro;
using UnityEngine;
using ZaldeLix.Assets;

public sealed class SaveLoaderMenuComponent : MenuComponent
{
        public enum LoadMode
        {
                Scene,
                EntryPoint,
        }

        public TextMeshProUGUI sceneNameText;

        public CanvasGroupFader canvasFader;

        public LoadMode loadMode;

        [Header("Fading")] 
        public ScreenFader.Settings fadeSettings;

        private SceneMapping sceneMapping;

        private bool initialized;

        public bool ShouldSave { get; set; }

        public void Initialize()
        {
                SetButtonText();
        }

        protected override void SetButtonText()
        {
                base.SetButtonText();
                if (SceneManager.QueuedEntryPoint == null)
                {
                        // With no queued entry point, the object is hidden and sceneMapping keeps
                        // any earlier value.
                        gameObject.SetActive(false);
                        return;
                }

                gameObject.SetActive(true);
                
                // sceneMapping is resolved here and reused by StartScene in Scene mode, so this
                // must run before a load in that mode.
                sceneMapping = SceneManager.GetSceneMapping(SceneManager.QueuedEntryPoint.Value);
                var sceneID = sceneMapping.ToSceneIdentifier();
                var locID = SceneManager.Instance.sceneNames.GetID(sceneID);

                if (sceneNameText != null)
                {
                        var sceneName = LocalizationManager.Get(locID);
                        if (string.IsNullOrEmpty(sceneName))
                        {
                                // An empty or missing localization shows the scene identifier
                                // instead of blank text.
                                sceneName = $"Something went wrong at {sceneID}";
                        }

                        sceneNameText.SetText(sceneName);
                }
        }

        public override void OnButtonClick()
        {
                base.OnButtonClick();
                GoToScene();
        }

        public void GoToScene()
        {
                // The load starts only once the fade out has finished, through the StartScene
                // callback.
                ScreenFadeManager.ScreenFader.FadeOut(fadeSettings, StartScene);
        }

        private void StartScene()
        {
                if (loadMode == LoadMode.EntryPoint)
                {
                        // EntryPoint mode reads the queued entry point again at load time rather
                        // than using the cached mapping.
                        SceneManager.LoadScene(SceneManager.QueuedEntryPoint.Value, SceneManager.LoadMode.UseLoadscreen,
                                ShouldSave);
                }
                else
                {
                        SceneManager.LoadScene(sceneMapping, SceneManager.LoadMode.UseLoadscreen, ShouldSave);
                }
        }
}
