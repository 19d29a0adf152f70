/*
 * Each time the rect resizes, sets the target image to the sprite whose width-to-height ratio best
 * suits the rect.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public sealed class BackgroundSpriteChooser : UnityEngine.EventSystems.UIBehaviour {
    #region Serialized Fields
    [Tooltip("The image to select an appropriate sprite for.")]
    public Image targetImage;
    [Tooltip("The sprites to choose from.")]
    public Sprite[] sprites;
    #endregion

    #region Fields
    private RectTransform rectTransform;
    #endregion

    #region Accessors
    private RectTransform RectTransform {
        get {
            if (rectTransform == null) {
                rectTransform = GetComponent<RectTransform>();
            }

            return rectTransform;
        }
    }
    #endregion

    #region Callbacks
    protected override void OnRectTransformDimensionsChange() {
        targetImage.sprite = GetBestSprite();
    }
    #endregion

    /// <summary>
    /// The first non-null sprite always wins, because the start value of negative infinity makes it
    /// both closer and on the narrow side. After that a sprite wider than the rect wins over any
    /// narrower best, even a closer one. For example, with a rect aspect of 1.5 and sprites of 1.4
    /// then 2.0, the 2.0 sprite is chosen, and a later 1.6 would replace it as closer. A null or
    /// empty array gives null.
    /// </summary>
    private Sprite GetBestSprite() {
        Rect rect = RectTransform.rect;
        float aspect = rect.width / rect.height;
        Sprite bestResult = null;
        float bestAspect = float.NegativeInfinity;

        if (sprites != null) {
            for (int i = 0; i < sprites.Length; ++i) {
                if (sprites[i] != null) {
                    Vector3 extents = sprites[i].bounds.extents;
                    float currAspect = extents.x / extents.y;
                    bool closer = Mathf.Abs(currAspect - aspect) < Mathf.Abs(bestAspect - aspect);
                    bool currGreater = currAspect > aspect;
                    bool bestLess = bestAspect < aspect;

                    if ((currGreater && closer) || (currGreater && bestLess) || (closer && bestLess)) {
                        bestAspect = currAspect;
                        bestResult = sprites[i];
                    }
                }
            }
        }

        return bestResult;
    }
}
