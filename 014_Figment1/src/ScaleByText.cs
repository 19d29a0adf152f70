/*
 * Resizes its own `RectTransform` to follow the width of a TextMeshPro text. Without `useRatio`,
 * the width is copied directly. With `useRatio`, the size taken in `Start` is scaled by the text
 * width divided by `startValue`, within the configured ratio bounds.
 */
using TMPro;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class ScaleByText : MonoBehaviour
{
    public TextMeshProUGUI text;
    public bool useRatio = true;
    [Optional("useRatio")]
    public float minRatio = 1;
    [Optional("useRatio")]
    public float maxRatio = 10;
    [Optional("useRatio")]
    public float startValue;
    RectTransform trans;
    public bool IsDirty { get; set; }
    Vector2 orgSize;

    public RectTransform Trans
    {
        get
        {
            if (trans == null)
                trans = transform as RectTransform;
            return trans;
        }
    }

    void Start()
    {
        orgSize = Trans.sizeDelta;
    }

    [ContextMenu("Resize")]
    public void Resize()
    {
        if (Trans == null)
            return;

        // Both updates are forced so `preferredWidth` reflects the current text rather than the
        // last layout.
        text.ForceMeshUpdate();
        Canvas.ForceUpdateCanvases();

        float width = text.preferredWidth;
        // For example, `startValue` 100 and width 250 give a ratio of 2.5. A `startValue` of 0
        // gives infinity or NaN, and both fall to the reset branch.
        float ratio = width/ startValue;

        if (!useRatio)
        {
            Trans.sizeDelta = Trans.sizeDelta.ReplaceX(width);
        }else if(ratio > minRatio && ratio < maxRatio)
        {
            var newSize = orgSize;
            newSize.x = orgSize.x * ratio;
            Trans.sizeDelta = newSize;
        }
        else
        {
            Trans.sizeDelta = orgSize;
        }
    }
}
