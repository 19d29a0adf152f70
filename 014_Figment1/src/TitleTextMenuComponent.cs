/*
 * Shows a localized title in a TextMeshPro label, refreshing it on every language change and
 * resizing an optional image to fit the text. Reset fills in missing references from the children,
 * and a missing label deactivates the object in Start.
 */
using TMPro;
using UnityEngine;
using Figment;

public sealed class TitleTextMenuComponent : MonoBehaviour
{
        [LocalizationMigration("titleText")]
        public Localization LOCALIZATION_titleText;
        
        [HideInInspector]
        public LocalizationID titleText;

        public TextMeshProUGUI textUI;

        public ScaleByText imageRescaler;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; fields already set
        /// are kept.
        /// </summary>
        private void Reset()
        {
                if (textUI == null)
                {
                        textUI = GetComponentInChildren<TextMeshProUGUI>();
                }

                if (imageRescaler == null)
                {
                        imageRescaler = GetComponentInChildren<ScaleByText>();
                }
        }

        private void Start()
        {
                if (textUI == null)
                {
                        // Without a label there is nothing to show, so the object is hidden and no
                        // language handler is added.
                        gameObject.SetActive(false);
                        return;
                }

                LocalizationManager.OnLanguageChanged += SetText;
                // Called once directly so the title appears before any language change.
                SetText();
        }

        void SetText()
        {
                textUI.SetText(LocalizationManager.Get(LOCALIZATION_titleText));

                if (imageRescaler != null)
                {
                        // Resized after the text is set, so the image follows the new text.
                        imageRescaler.Resize();
                }
        }
}
