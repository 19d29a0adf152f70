/*
 * Lets the player cycle an enum config value whose options are shown as localized labels, with one
 * label per underlying integer value. Clicking or moving steps that integer with wrap-around,
 * writes it back through Enum.Parse on the config's value type, and refreshes the label.
 * MigrateLocalization builds the label array from the LocalizationID array.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Figment;

public sealed class ConfigEnumMenuComponent : ConfigMenuComponent, IManualLocalizationMigrator
{
    [HideInInspector] public Localization[] LOCALIZATION_options;
    [HideInInspector] public LocalizationID[] options;

    public TextMeshProUGUI selectionText;

    public ControlledAudioSourceClip selectorRight;
    public ControlledAudioSourceClip selectorLeft;

    //--------------------------------------------------------
    // Helpers
    //--------------------------------------------------------
    private int GetSelected()
    {
        if (Config != null) {
            // The boxed enum is unboxed to int, so the enum's underlying type must be int. Values
            // past the last label fall back to 0; for example, value 5 with 3 labels shows label
            // 0.
            int selected = (int) Config.GetValueAsObject();
            selected = selected > LOCALIZATION_options.Length - 1 ? 0 : selected;
            return selected;
        }

        return 0;
    }

    private bool SetSelected(int i)
    {
        if (Config != null) {
            try {
                // The index is parsed as numeric text, so labels map to enum values by their
                // integer value, not by declaration order. A parse exception or a rejected set
                // returns false.
                object value = Enum.Parse(Config.GetTypeOfValue(), i.ToString());

                if (value != null) {
                    return Config.SetValueAsObject(value);
                }
            }
            catch(Exception) {
                return false;
            }
        }

        return false;
    }

    //--------------------------------------------------------
    // MenuComponent
    //--------------------------------------------------------
    protected override void OnActivate()
    {
        base.OnActivate();
        UpdateVisuals();
    }

    protected override void UpdateVisuals(bool instant = false)
    {
        base.UpdateVisuals(instant);
        string localizedSelection = LocalizationManager.Get(LOCALIZATION_options[GetSelected()]);
        selectionText.SetText(localizedSelection);
    }

    //--------------------------------------------------------
    // Controls
    //--------------------------------------------------------
    public override void OnButtonClick()
    {
        base.OnButtonClick();
        Advance(true);
        EventSystem.current.SetSelectedGameObject(this.gameObject);
    }

    public void Advance(bool right)
    {
        // Wraps at both ends. With 3 labels, length is 2, so right from 2 gives 3 and wraps to 0,
        // and left from 0 gives -1 and wraps to 2.
        int nextSelected = GetSelected() + (right ? 1 : -1);
        int length = LOCALIZATION_options.Length - 1;
        nextSelected = nextSelected > length ? 0 : nextSelected;
        nextSelected = nextSelected < 0 ? length : nextSelected;
        if (right) {
            selectorRight.SafePlay();
        }
        else {
            selectorLeft.SafePlay();
        }

        // The sound has already played whether or not this write succeeds; UpdateVisuals then
        // shows whatever value the config now holds.
        SetSelected(nextSelected);
        UpdateVisuals();
    }

    protected override bool OnMove(Vector2 axis)
    {
        base.OnMove(axis);
        if (axis.x != 0) {
            bool right = axis.x > 0 ? true : false;
            Advance(right);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Replaces the label array with one Localization per ID, each built from the ID's string form
    /// and kept in the same order as options.
    /// </summary>
    public void MigrateLocalization()
    {
        List<Localization> newLocalization = new List<Localization>();
        foreach (LocalizationID id in options) {
            newLocalization.Add(new Localization(id.ToString()));
        }

        this.LOCALIZATION_options = newLocalization.ToArray();
    }
}
