/*
 * A serializable rule that checks the running platform against a list, matching either when the
 * platform is in the list or when it is not.
 */
using System;
using ZaldeLix;
using UnityEngine;

[Serializable]
public struct RuntimePlatformMask
{
    public enum Match
    {
        IsPlatform,
        IsNotPlatform
    }

    public RuntimePlatform[] platforms;
    public Match match;

    public bool IsMatch
    {
        get
        {
            RuntimePlatform currentPlatform = Application.platform;
            // Comparing with equality flips the result by mode: IsPlatform is true when the list
            // contains the platform, and IsNotPlatform is true when it doesn't.
            return platforms.AOTContains(currentPlatform) == (match == Match.IsPlatform);
        }
    }
}
