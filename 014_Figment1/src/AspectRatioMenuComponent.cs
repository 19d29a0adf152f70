using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Figment;

public sealed class AspectRatioMenuComponent : ConfigMenuComponent
{
    public TextMeshProUGUI selectionText;
    public ConfigResolutionMenuComponent resolutionComponent;

    public ControlledAudioSourceClip selectorRight;
    public ControlledAudioSourceClip selectorLeft;

    [LocalizationMigration("aspectRatioOther")] public Localization LOCALIZATION_aspectRatioOther;
    [HideInInspector] public LocalizationID aspectRatioOther;

    private int aspectRatioEnumLength;
    private Dictionary<FigmentConfiguration.AspectRatio, string> ratioLookup;
    private FigmentConfiguration.AspectRatio lastRatio;

    public AspectRatioMenuComponent() {
        this.aspectRatioEnumLength = Enum.GetValues(typeof(FigmentConfiguration.AspectRatio)).Length;
        this.ratioLookup = new Dictionary<FigmentConfiguration.AspectRatio, string>() {
            { FigmentConfiguration.AspectRatio.Aspect4_3, "4:3" },
            { FigmentConfiguration.AspectRatio.Aspect16_10, "16:10" },
            { FigmentConfiguration.AspectRatio.Aspect16_9, "16:9" },
            { FigmentConfiguration.AspectRatio.Aspect21_9, "21:9" },
            { FigmentConfiguration.AspectRatio.Other, "?" },
        };
    }

    protected override void OnActivate()
    {
        if (resolutionComponent == null) {
            Debug.LogError("Missing reference to ConfigResolutionMenuComponent");
            this.gameObject.SetActive(false);
        }

        base.OnActivate();
        // The "Other" label is filled in here rather than in the constructor so that it uses the
        // language that is active when the menu opens.
        ratioLookup[FigmentConfiguration.AspectRatio.Other] = LocalizationManager.Get(LOCALIZATION_aspectRatioOther);
        UpdateVisuals();
    }

    protected override void Update()
    {
        base.Update();
        // Polls the resolution component each frame, so the label follows ratio changes made
        // through the resolution picker as well.
        if (resolutionComponent.CurrentAspectRatio != lastRatio) {
            this.lastRatio = resolutionComponent.CurrentAspectRatio;
            UpdateVisuals();
        }
    }

    protected override void UpdateVisuals(bool instant = false)
    {
        base.UpdateVisuals(instant);
        string ratioText = ratioLookup[resolutionComponent.CurrentAspectRatio];
        selectionText.SetText(ratioText);
    }

    public override void OnButtonClick()
    {
        base.OnButtonClick();
        Advance(true);
        EventSystem.current.SetSelectedGameObject(this.gameObject);
    }

    /// <summary>
    /// Steps the ratio by toAdd and reports false when the resolution list has no entry for that
    /// ratio, so the caller can try the next one. The index wraps around in both directions, so
    /// with 5 ratios and toAdd -1 from index 0 it lands on 4.
    /// </summary>
    private bool Advance(int toAdd)
    {
        int length = aspectRatioEnumLength;
        int selected = (int) resolutionComponent.CurrentAspectRatio + toAdd; //SAFE: This is an enum, but there's no C# way of expressing this constraint, so we cast to and from int
        selected = selected % length;
        selected = selected < 0 ? selected + length : selected;

        if (!resolutionComponent.HasRatio((FigmentConfiguration.AspectRatio) selected)) {
            return false;
        }

        resolutionComponent.CurrentAspectRatio = (FigmentConfiguration.AspectRatio) selected; //SAFE: see above
        UpdateVisuals();
        return true;
    }

    public void Advance(bool right)
    {
        int increment = right ? 1 : -1;

        // Tries offsets 1, 2 and so on up to the enum length in the chosen direction and stops at
        // the first ratio that has resolutions. If none has any, the ratio stays as it is, but the
        // sound still plays.
        for (int i = 1; i < aspectRatioEnumLength + 1; i++) {
            int toAdd = increment * i;
            if (Advance(toAdd)) {
                break;
            }
        }

        if (right) {
            selectorRight.SafePlay();
        } else {
            selectorLeft.SafePlay();
        }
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
    /// Aspect ratio has no config of its own; the chosen resolution is saved by the resolution
    /// component, so apply and revert do nothing here.
    /// </summary>
    public override void ApplyConfig()
    {
        // Does not apply
    }

    public override void RevertToDefaults()
    {
        // Does not apply
    }

    public override void RevertToNonDirty()
    {
        // Does not apply
    }
}
