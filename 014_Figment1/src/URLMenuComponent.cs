/*
 * A menu button that opens url through Application.OpenURL; on non-desktop devices it deactivates
 * itself in Start.
 */
using UnityEngine;

class URLMenuComponent : MenuComponent
{
    public string url;
    public bool openInSteamOverlay;

    protected override void OnActivate()
    {
        base.OnActivate();
        
    }

    public override void OnButtonClick()
    {
        base.OnButtonClick();
        Application.OpenURL(url);
    }

    protected override void Start()
    {
        // base.Start runs only on desktop devices.
        if (!CanOpenWebsites()) gameObject.SetActive(false);
        else base.Start();
    }

    bool CanOpenWebsites()
    {
        if (SystemInfo.deviceType == DeviceType.Desktop)
        {
            return true;
        }

        return false;
    }
}
