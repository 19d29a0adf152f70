using TMPro;
using UnityEngine;

/// <summary>
/// Swaps a TMP text's font and material to match the current language, and again whenever the
/// language changes.
/// </summary>
public sealed class SetTextMeshProFontByLanguage : MonoBehaviour
{
    public TextMeshProUGUI textMeshProGUI;
    public TextType type;
    public TextStyle style;
    public bool allowRightToLeft = true;

    void Start()
    {
        LocalizationManager.OnLanguageChanged += SetFontByLanguage;
        SetFontByLanguage(LocalizationManager.Language);
    }

    private void SetFontByLanguage()
    {
        SetFontByLanguage(LocalizationManager.Language);
    }

    private async void SetFontByLanguage(Language language)
    {
        // The text stays hidden while the font loads, so glyphs never render in the wrong font.
        // Right-to-left is on only for a right-to-left language, where allowRightToLeft is set.
        textMeshProGUI.enabled = false;
        textMeshProGUI.isRightToLeftText = allowRightToLeft && Locale.IsLanguageRightToLeft(language);
        (TMP_FontAsset font, Material material) = await LocalizationManager.LanguageToFonts.GetFont(language, type, style);
        // The font and material are assigned only when they differ, which avoids rebuilding the
        // text needlessly.
        if (textMeshProGUI.font != font)
        {
            textMeshProGUI.font = font;
        }
        if (textMeshProGUI.fontSharedMaterial != material)
        {
            textMeshProGUI.fontSharedMaterial = material;
        }
        textMeshProGUI.enabled = true;
    }
}
