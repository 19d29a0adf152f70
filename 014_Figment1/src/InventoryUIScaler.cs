/*
 * Keeps a UI element sized to the camera zoom by scaling its Awake-time scale by the ratio of the
 * camera's orthographic size to defaultCameraSize. It can also place the element at the player's
 * position plus an offset each frame. Nothing updates while no player exists.
 */
using UnityEngine;

public sealed class InventoryUIScaler : MonoBehaviour 
{
    [SerializeField]
    private float MobileUIScaleFactor = 1.0f;

    public float defaultCameraSize;

    public Vector3 offset;
    public bool followPlayer;

    RectTransform cachedRectTransform;
    RectTransform CachedRectTransform
    {
        get
        {
            if (cachedRectTransform == null)
            {
                cachedRectTransform = GetComponent<RectTransform>();
            }

            return cachedRectTransform;
        }
    }

    private Vector3 defaultUIScale;
    private float currentsizeRatio;

    void Awake()
    {
        defaultUIScale = CachedRectTransform.localScale;
    }

    void Update()
    {
        if (!PlayerManager.PlayerExists)
        {
            return;
        }

        if (followPlayer)
        {
            transform.position = PlayerManager.Transform.position + offset;
        }

        UpdateScale();
    }

    private void UpdateScale()
    {
        if (CameraManager.Camera != null)
        {
            // Example: defaultCameraSize 5 and orthographic size 10 give ratio 2, doubling the
            // original scale. currentsizeRatio starts at 0, so the first frame with a camera
            // applies the scale, and later frames write only when the ratio changes.
            var ratio = CameraManager.Camera.orthographicSize / defaultCameraSize;

            if (!Mathf.Approximately(ratio, currentsizeRatio))
            {
                CachedRectTransform.localScale = (defaultUIScale) * ratio;
                currentsizeRatio = ratio;
            }
        }
    }
}
