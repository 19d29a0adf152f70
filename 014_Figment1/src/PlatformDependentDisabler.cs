/*
 * Deactivates its own GameObject at `Awake` whenever `disableForPlatforms` reports a match.
 */
using UnityEngine;

public sealed class PlatformDependentDisabler : MonoBehaviour
{
    public RuntimePlatformMask disableForPlatforms;

    void Awake()
    {
        if (disableForPlatforms.IsMatch)
        {
            gameObject.SetActive(false);
        }
    }
}
