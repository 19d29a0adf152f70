/*
 * Shows a purchase screen in place of a scene that is not free. In Start, if the target scene is
 * not free, it subscribes to scene state and purchase events and fades in. On
 * IntermediateSceneReady, the load screen is hidden, a dedicated camera is spawned and registered,
 * and the screen prefab is loaded from a bundle into the container. On purchase, the load screen
 * resumes the current transition, the screen and camera are destroyed, and the purchase handler
 * unsubscribes.
 */
using System.Threading.Tasks;
using ZaldeLix.Assets;
using ZaldeLix.Utility;
using UnityEngine;
using Figment.IAP;

public class PurchaseFullGameScreen : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private LoadScreen loadScreen;
    [SerializeField]
    private TInterpolator fadeInterpolator;
    [SerializeField]
    private Transform purchaseScreenContainer;
    [SerializeField]
    private BundleReference purchaseScreenBundleRef;
    [SerializeField]
    private Camera loadScreenCameraPrefab;

    private PurchaseScreen purchaseScreenInstance;

    private Camera loadScreenCameraInstance;

    private Canvas canvas;

    #endregion Fields

    void HandleSceneStateChanged(SceneManager.SceneState state)
    {
        if (state == SceneManager.SceneState.IntermediateSceneReady)
        {
            ScreenFadeManager.ScreenFader.FadeIn();
            LoadScreen.Instance.SetActive(false);

            loadScreenCameraInstance = UnityEngine.Object.Instantiate(loadScreenCameraPrefab);
            CameraManager.Instance.Register(loadScreenCameraInstance);

            // Not awaited, so the rest of the setup runs when the bundle finishes loading, after
            // this handler has returned.
            InstantiateScreen();
        }
    }

    async ValueTask InstantiateScreen()
    {
        PurchaseScreen asset = await purchaseScreenBundleRef.LoadMainAsset<PurchaseScreen>();
        purchaseScreenInstance = Instantiate(asset, purchaseScreenContainer);

        RectTransform rectTransform = purchaseScreenInstance.GetComponent<RectTransform>();
        rectTransform.localScale = Vector3.one;
        rectTransform.localPosition = Vector3.zero;
        // Resets scale, position and size offset so the prefab's own values do not offset it
        // inside the container.
        rectTransform.sizeDelta = Vector2.zero;

        canvas.worldCamera = loadScreenCameraInstance;
        PersistentUIManager.LoadingIndicator.DoFade(LoadingIndicator.Fade.ToTransparent);

        purchaseScreenInstance.EnableScreen();
    }

    [InspectorButton(bindings: PlayTime.Default)]
    private void testState()
    {
        HandleSceneStateChanged(SceneManager.SceneState.IntermediateSceneReady);
    }

    void Start()
    {
        fadeInterpolator.SetT(0f);

        if (!IAPManager.IsSceneFree(SceneManager.CurrentSceneTransition.To))
        {
            canvas = GetComponent<Canvas>();

            SceneManager.OnStateChanged += HandleSceneStateChanged;
            // Handles the current state right away, in case IntermediateSceneReady was reached
            // before the subscription.
            HandleSceneStateChanged(SceneManager.State);
            fadeInterpolator.SetTarget(1f);

            IAPManager.OnGameUnlockPurchased += OnGamePurchased;
        }
    }

    private void OnGamePurchased()
    {
        loadScreen.ActivateLoadScreen(SceneManager.CurrentSceneTransition);

        fadeInterpolator.SetTarget(0f);

        LoadScreen.Instance.SetActive(true);

        purchaseScreenInstance.DisableScreen();

        Destroy(purchaseScreenInstance.gameObject);
        Destroy(loadScreenCameraInstance.gameObject);
        CameraManager.Instance.DestroyManager();

        PersistentUIManager.LoadingIndicator.DoFade(LoadingIndicator.Fade.ToOpaque);

        // Unsubscribing stops later purchase events from reaching this instance.
        IAPManager.OnGameUnlockPurchased -= OnGamePurchased;
    }
}
