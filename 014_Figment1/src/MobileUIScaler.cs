/*
 * On tablets, replaces the RectTransform's anchored position, size and scale with inspector-set
 * tablet values, once in Awake. On other devices the layout is left as authored.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class MobileUIScaler : MonoBehaviour
{
    [SerializeField] private Vector3 tabletAnchoredPosition;
    [SerializeField] private Vector2 tabletSize;
    [SerializeField] private Vector3 tabletScale = Vector3.one;

    private RectTransform rectTransform;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();

        if (MobileManager.IsTablet)
        {
            UseTabletTransform();
        }
    }

    private void UseTabletTransform()
    {
        // anchoredPosition is a Vector2, so the z component of the Vector3 field is dropped.
        rectTransform.anchoredPosition = tabletAnchoredPosition;
        rectTransform.sizeDelta = tabletSize;
        rectTransform.localScale = tabletScale;
    }
}
