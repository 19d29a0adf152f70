/*
 * Holds a list of button-hint entries and an index that picks the active one. Int pings change
 * that index, and saved state stores it as a single byte. Each entry pairs older LocalizationID
 * fields with Localization fields, and MigrateLocalization copies the older values into the newer
 * ones.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using Figment;

[System.Serializable]
public sealed class ButtonHintSet
{
    [Tooltip("Title word for the interactable (Battery, Teddy Bear, Item Socket, etc.)")]
    [LocalizationMigration("title")]
    public Localization LOCALIZATION_title = LocalizationID.EMPTY;

    [LocalizationMigration("useTitle")]
    public Localization LOCALIZATION_useTitle = LocalizationID.ACTION_USE;


    public LocalizationID title;

    [Tooltip("Set to true to hide the item use hint when the interactable can't receive an item.")]
    [FormerlySerializedAs("hideUseHint")]
    public bool hideItemUseHint;

    [Tooltip("Set to true to hide the use hint when the interactable can't be interacted with.")]
    public bool hideInteractUseHint;

    [Tooltip("Title word for using the interactable (Pick up, Use, Kick, etc.)")]
    public LocalizationID useTitle = LocalizationID.ACTION_USE;
}

/// <summary>
/// Interactable that can receive actions from interactions.
/// </summary>
public sealed class InteractButtonHintPingable : PingableStateBehaviour, IManualLocalizationMigrator
{
    [Tooltip("The index of the button hint state to use.")]
    public int elementIndex;

    [Tooltip("Button states for the interactable to use.")]
    public ButtonHintSet[] states;

    /// <summary>
    /// Get the <see cref="ButtonHintSet"/> that is currently active.
    /// </summary>
    /// <returns><see cref="ButtonHintSet"/> that is currently active or null if the index isn't valid.</returns>
    public ButtonHintSet GetHints()
    {
        // Returns null instead of throwing when the array is unassigned or the index is out of
        // range, for example index 3 with three entries, or any negative index.
        if (states != null
            && elementIndex >= 0
            && elementIndex < states.Length)
        {
            return states[elementIndex];
        }

        return null;
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only int parameters reach the base ping; any other parameter type is logged and
        // otherwise ignored.
        if (parameter.parameterType == PingParameterType.Int)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Int)
        {
            // The int parameter is taken as the new index without a range check; GetHints later
            // returns null for an out-of-range value.
            elementIndex = parameter.intParameter;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void SetState(IReader reader)
    {
        // GetState writes the index with WriteByte and this reads it back with ReadByte, so the
        // two must stay paired for saved states to load.
        elementIndex = reader.ReadByte();
    }

    public override void GetState(IWriter writer)
    {
        writer.WriteByte(elementIndex);
    }

    public void MigrateLocalization()
    {
        // Overwrites both Localization fields of every entry with the values held in that entry's
        // older ID fields.
        foreach (ButtonHintSet set in states)
        {
            set.LOCALIZATION_title = set.title;
            set.LOCALIZATION_useTitle = set.useTitle;
        }
    }
}
