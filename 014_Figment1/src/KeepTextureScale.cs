/*
 * Each frame passes the image's rect size times scale to its material as _ScaleRatio. When topMask
 * is set, w carries the mask's local height plus the offset, scaled. Start gives the image its own
 * material copy unless the material's name already contains "(clone)", and disables the object if
 * it has no Image.
 */
using UnityEngine;
using UnityEngine.UI;

public sealed class KeepTextureScale : MonoBehaviour
{
    Image img;
    RectTransform cachedRectTransform;

    public float scale = 0.01f;
    public RectTransform topMask;
    public Vector3 topMaskOffset;

    [ReadOnly]
    public Vector2 dimensions;

    void Start()
    {
        cachedRectTransform = transform as RectTransform;
        img = GetComponent<Image>();

        if (img == null)
        {
            gameObject.SetActive(false);
            return;
        }

        if (!img.material.ToString().ToLower().Contains("(clone)")){
            Material renderedInstance = Object.Instantiate(img.material);
            img.material = renderedInstance;
        }

    }

    void Update()
    {
        dimensions = cachedRectTransform.rect.size;
        // The Vector2-to-Vector4 conversion leaves z and w at zero; a 200 by 50 rect at 0.01 gives
        // (2, 0.5, 0, 0).
        Vector4 scaleRatio = dimensions * scale;
        
        if (topMask != null)
        {
            scaleRatio.w = (topMaskOffset.y + transform.InverseTransformPoint(topMask.position).y) * scale;
        }

        img.material.SetVector("_ScaleRatio", scaleRatio);
    }
}
