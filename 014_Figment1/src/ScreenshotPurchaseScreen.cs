/*
 * Purchase screen that cycles a carousel of screenshots and pans the main camera along x during
 * each slide. Two RawImages take turns: when a slide finishes, the current image takes the texture
 * that slid in, the index wraps, and the next texture is loaded. A pause timer of
 * timeBetweenSlides gates each slide, and slideInterpolator's ForwardReached event ends it. Button
 * labels come from localization and the store price, and refresh when the language changes.
 */
using System.Collections.Generic;
using ZaldeLix.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Figment.IAP;

public sealed class ScreenshotPurchaseScreen : PurchaseScreen
{
    #region Fields

    [SerializeField]
    private float timeBetweenSlides;
    [SerializeField]
    private Interpolation pollenInterpolation;
    [SerializeField]
    private float pollenCameraSlideMovement;
    [SerializeField]
    private TInterpolator slideInterpolator;
    [SerializeField]
    private TInterpolator pollenInterpolator;
    [SerializeField]
    private List<Texture> screenshots;
    [SerializeField]
    private RawImage currentScreenshot;
    [SerializeField]
    private RawImage nextScreenshot;
    [SerializeField]
    private Localization purchaseTextID;
    [SerializeField]
    private Localization restorePurchasesTextID;
    [SerializeField]
    private TextMeshProUGUI purchaseText;
    [SerializeField]
    private TextMeshProUGUI restorePurchasesText;
    [SerializeField]
    private TextMeshProUGUI priceText;
    [SerializeField]
    private Button initialSelectedButton;

    private Transform mainCamera;

    private int currentScreenshotIndex;

    private TimeValue slidePauseTimer;
    private TimeValue slideTimer;

    private bool isSliding;
    private float cameraStartPosition;
    #endregion Fields

    private void Awake()
    {
        currentScreenshotIndex = 0;
        isSliding = false;

        // Needs at least one screenshot. With exactly one, both images show the same texture.
        currentScreenshot.texture = screenshots[0];
        nextScreenshot.texture = screenshots[GetNextIndex()];

        slideInterpolator.OnStateChanged += OnInterpolatorStateChanged;

        slidePauseTimer = TimeValue.Delay(timeBetweenSlides);

        IngameUIManager.OnUITypeChanged += OnUITypeChanged;
    }

    private void Start()
    {
        mainCamera = CameraManager.Camera.transform;

        SetButtonText();

        LocalizationManager.OnLanguageChanged += OnLanguageChanged;

        initialSelectedButton.Select();
    }

    void Update()
    {
        if (slidePauseTimer.HasPassed && !isSliding)
        {
            // The timer restarts when a slide begins, so the interval is measured from the
            // previous slide's start. A slide longer than the interval is followed immediately by
            // the next one.
            slidePauseTimer = TimeValue.Delay(timeBetweenSlides);
            SlideScreenshots();
        }

        if(isSliding)
        {
            // Fraction of the slide elapsed: 0.25 s into a 0.5 s slide gives 0.5. The camera x is
            // cameraStartPosition plus pollenCameraSlideMovement times the eased t.
            float t = slideTimer.TimeSince / slideInterpolator.durationIn;
            float currentPollenPosition = pollenCameraSlideMovement * Interpolate.Get(t,pollenInterpolation);
            mainCamera.position = mainCamera.position.ReplaceX(cameraStartPosition + currentPollenPosition);
        }
    }

    private int GetNextIndex()
    {
        // Wraps around: with 3 screenshots, index 2 is followed by 0.
        return (currentScreenshotIndex + 1) % screenshots.Count;
    }

    [InspectorButton(bindings: PlayTime.Default)]
    private void SlideScreenshots()
    {
        isSliding = true;
        slideInterpolator.SetTarget(1f);

        slideTimer = default;
        slideTimer.Set();

        // Captured for each slide, so the pan is relative to where the camera was when the slide
        // began.
        cameraStartPosition = CameraManager.Camera.transform.position.x;
    }

    private void SetButtonText()
    {
        string purchaseText = LocalizationManager.Get(this.purchaseTextID);
        string restorePurchasesText = LocalizationManager.Get(this.restorePurchasesTextID);
        string priceText = IAPManager.GetLocalizedPriceString("unlockFigment");

        // An empty localized string leaves the current label text in place. The price text is
        // always written.
        if (!purchaseText.IsNullOrEmpty())
            this.purchaseText.text = purchaseText;
        if (!restorePurchasesText.IsNullOrEmpty())
            this.restorePurchasesText.text = restorePurchasesText;

        this.priceText.text = priceText;
    }

    private void OnInterpolatorStateChanged(TInterpolator interpolator, TInterpolatorState state)
    {
        if (state == TInterpolatorState.ForwardReached)
        {
            // Rewinds the slide interpolator so the next SetTarget(1f) plays from the start again.
            interpolator.SetT(0f);
            pollenInterpolator.SetTarget(0f);

            currentScreenshot.texture = nextScreenshot.texture;
            currentScreenshotIndex = GetNextIndex();

            int nextIndex = GetNextIndex();

            nextScreenshot.texture = screenshots[nextIndex];

            isSliding = false;
        }
    }

    private void OnUITypeChanged(IngameUIManager.UIType type)
    {
        // Any UI change other than to StartGame selects the initial button again.
        if (type != IngameUIManager.UIType.StartGame)
        {
            initialSelectedButton.Select();
        }
    }

    private void OnLanguageChanged()
    {
        SetButtonText();
    }
}
