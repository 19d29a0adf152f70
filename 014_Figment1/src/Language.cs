/// <summary>
/// The game languages; English is the default.
/// </summary>
public enum Language
{
    English,
    Danish,
    French,
    Italian,
    German,
    Spanish,
    Portuguese,
    Indonesian,
    Turkish,
    Malay,
    Polish,
    Russian,
    Ukrainian,
    Arabic,
    Farsi,
    Korean,
    Japanese,
    ChineseTraditional,
    ChineseSimplified,
}
