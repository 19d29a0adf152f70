/*
 * On start, writes "v", the version name and the short revision identifier in brackets into the
 * text field. Any exception while reading the version is logged rather than passed on.
 */
using System;
using ZaldeLix;
using ZaldeLix.Versioning;
using Version = ZaldeLix.Versioning.Version;
using TMPro;
using UnityEngine;

public sealed class VersionUI : MonoBehaviour
{
    public TextMeshProUGUI versionText;

    void Start()
    {
        try
        {
            if (versionText != null)
            {
                var versionString = "v" + Version.VersionName + " [" + Version.RepositoryRevision.Revision.ShortIdentifier + "]";
                versionText.SetText(versionString);
            }
        }
        catch
        {
            BedLog.Log(this, "Failed to retrieve version");
        }
    }
}
