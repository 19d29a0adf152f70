using UnityEngine;

/// <summary>
/// Pretends that a transform is a child of another transform.
/// This allows positions to propograte (by matching change)
/// but not size delta, so we mimic those automatically.
/// 
/// THIS CAN RUN IN EDITOR!
/// </summary>
[ExecuteInEditMode]
public sealed class CanvasPretendChild : MonoBehaviour {
    public RectTransform target;
    public Vector3 offset;
    private RectTransform cachedRectTransform;

    /// <summary>
    /// Should we try to match the y size?
    /// </summary>
    public bool copySizeDeltaY;
    /// <summary>
    /// Should we try to match the x size?
    /// </summary>
    public bool copySizeDeltaX;
    public Rect anchorOffset;
    public bool copyPosition = true;

    /// <summary>
    /// Without a RectTransform, cachedRectTransform stays null, and Update throws once a target is
    /// set.
    /// </summary>
    void Awake() {
        RectTransform rectTransform = transform as RectTransform;

        if(rectTransform != null) {
            cachedRectTransform = rectTransform;
            return;
        }

        this.Warning("{0} has no RectTransform but has a {1} attached!", gameObject.name, typeof(CanvasPretendChild));
    }

    void Update() {
        if(target != null) {
            if(copyPosition) {
                // Matches the world position plus offset every frame, including in the editor.
                cachedRectTransform.position = target.position + offset;
            }
            // Only the axes that are switched on are copied; the others keep their own size.
            Vector2 sizeDelta = cachedRectTransform.sizeDelta;
            if(copySizeDeltaY) {
                sizeDelta.y = target.sizeDelta.y;
            }
            if(copySizeDeltaX) {
                sizeDelta.x = target.sizeDelta.x;
            }
            cachedRectTransform.sizeDelta = sizeDelta;
        }
    }
}
