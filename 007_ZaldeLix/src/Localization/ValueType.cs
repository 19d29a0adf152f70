using System;
namespace ZaldeLix.Localization
{
    /// <summary>
    /// Kinds of localized values; only text exists.
    /// </summary>
    public enum ValueType
    {
        Text,
    }
}
