/*
 * Scales a touch control's sprites by screen density. Once the control raises its creation event,
 * it records the control offset and each sprite's size. After that, every frame compares the
 * screen DPI with a reference DPI and, when the resulting factor changes, resizes each sprite from
 * its recorded size. Subclasses extend the capture and the scaling through InitializeInternal and
 * UpdateScalesInternal.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using InControl;

[RequireComponent(typeof(ITouchControlNonAlloc))]
public class TouchControlScaler : MonoBehaviour
{
    [SerializeField]
    private int ReferenceDPI;
    [SerializeField, FormerlySerializedAs("ReferenceScreenInchHeight")]
    private float PhoneReferenceScreenInchHeight;
    [SerializeField]
    private float TabletReferenceScreenInchHeight;
    [SerializeField]
    private int FallbackDPI;
    [SerializeField]
    private float maxPhysicalScaling;

    protected ITouchControlNonAlloc touchControl;
    protected float currentScaleFactor;

    private Vector2 referenceOffset;
    private Dictionary<TouchSprite, Vector2> referenceSpriteSizes;
    private bool initialized;

    private void Awake()
    {
        touchControl = GetComponent<ITouchControlNonAlloc>();
        // Nothing is measured until the control exists; Initialize runs on its creation event.
        touchControl.OnControlCreated += Initialize;
    }

    private void Initialize()
    {
        referenceOffset = touchControl.ControlOffset;
        referenceSpriteSizes = new Dictionary<TouchSprite, Vector2>();

        foreach (TouchSprite sprite in touchControl.TouchSprites)
        {
            referenceSpriteSizes.Add(sprite, sprite.Size);
        }

        InitializeInternal();

        // Unsubscribes after the first creation, so later creations keep the first recorded sizes.
        touchControl.OnControlCreated -= Initialize;
        initialized = true;
    }

    private void Update()
    {
        if (!initialized)
        {
            return;
        }

        // A Screen.dpi of 0 falls back to FallbackDPI. Example: 320 dpi on a 160 reference gives
        // 2, then 1 + (1 − 2) = 0, clamped to 0.7 with maxPhysicalScaling 0.3, so denser screens
        // get smaller controls.
        float adjustmentRatio = (Screen.dpi == 0 ? FallbackDPI : Screen.dpi) / ReferenceDPI;
        adjustmentRatio = 1f + (1f - adjustmentRatio);
        adjustmentRatio = Mathf.Clamp(adjustmentRatio, 1f - maxPhysicalScaling, 1f + maxPhysicalScaling);

        // currentScaleFactor starts at 0, so the first frame after initialization applies the
        // scale; later frames rescale only when the factor changes.
        if (!Mathf.Approximately(currentScaleFactor, adjustmentRatio))
        {
            UpdateScales(adjustmentRatio);
            currentScaleFactor = adjustmentRatio;
        }
    }

    protected virtual void InitializeInternal()
    {
    }

    private void UpdateScales(float scaleFactor)
    {
        if (referenceSpriteSizes == null)
        {
            return;
        }

        foreach (KeyValuePair<TouchSprite, Vector2> kvPair in referenceSpriteSizes)
        {
            // Always scales from the recorded size, so successive factors do not compound.
            kvPair.Key.Size = kvPair.Value * scaleFactor;
        }

        UpdateScalesInternal(scaleFactor);
    }

    protected virtual void UpdateScalesInternal(float scaleFactor)
    {
    }
}
