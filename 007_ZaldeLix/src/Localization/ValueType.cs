using System;
namespace ZaldeLix.Localization
{
    /// <summary>
    /// Kinds of localized values.
    /// </summary>
    public enum ValueType
    {
        Text,
        Bool,
    }
}
