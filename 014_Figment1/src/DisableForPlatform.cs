using ZaldeLix;
using UnityEngine;

/// <summary>
/// Disables the instance if the platform is the same as the platform configured.
/// </summary>
public class DisableForPlatform : MonoBehaviour
{
    [SerializeField]
    private RuntimePlatformMask disableForPlatform;

    void Awake()
    {
        // This is checked once in Awake; later platform changes are not followed.
        if (disableForPlatform.IsMatch)
        {
            gameObject.SetActive(false);
        }
    }
}
