/*
 * Decides which binding style to use from the system language. A platform override is consulted
 * first; when it gives no value, the language is checked against a fixed set of East and Southeast
 * Asian languages.
 */
using UnityEngine;

public static class CultureUtility
{
    public static BindingStyle GetCulturalBindingStyle()
    {
        if (GetPlatformOverride() is BindingStyle style)
            return style;

        return IsOriental()
            ? BindingStyle.Oriental
            : BindingStyle.Occidental;
    }

    public static bool IsOriental()
    {
        return IsOriental(Application.systemLanguage);
    }

    /// <summary>
    /// Any language not listed, including SystemLanguage.Unknown, falls through to false and so
    /// yields the Occidental style.
    /// </summary>
    public static bool IsOriental(SystemLanguage language)
    {
        switch (language)
        {
            case SystemLanguage.Chinese:
            case SystemLanguage.ChineseSimplified:
            case SystemLanguage.ChineseTraditional:
            case SystemLanguage.Korean:
            case SystemLanguage.Japanese:
            case SystemLanguage.Thai:
            case SystemLanguage.Vietnamese:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns null, so GetCulturalBindingStyle falls back to the language check.
    /// </summary>
    private static BindingStyle? GetPlatformOverride()
    {
        return null;
    }
}
