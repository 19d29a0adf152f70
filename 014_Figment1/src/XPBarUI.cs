/*
 * XP bar on BarUI whose maximum is the XP needed for the next level and whose value is the
 * player's XP, updated from the baubles event. Its height follows the health bar: when that bar
 * rebuilds sections, this one sizes its own sections to the health maximum plus an offset, less
 * its own anchored height. RefreshAppearance raises XPMaxChanged, which the health bar and the
 * steam effect handle.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class XPBarUI : BarUI
{
    [Header("XP bar specific")]
    public HealthBarUI HPBar;
    public RectTransform gaugeTop;
    public float OffsetFromHPBar;

    private float lastHPMaxVal;

    public float liquidGlowDuration = 0.5f;
    public Transform steamExitScreenTransform; 

    public event System.Action XPMaxChanged;

    public override void RefreshAppearance()
    {
        // Setting the maximum also reapplies the current XP value.
        HandleMaxValueChange(PlayerManager.Health.XPNeededForNextLevel);

        if (XPMaxChanged != null)
        {
            XPMaxChanged();
        }
    }

    protected override void HookupEvents()
    {
        if (PlayerManager.PlayerExists)
        {
            PlayerManager.Health.BaublesChanged += HandleValueChange;
            PlayerManager.Health.OnPreLoadState += HandlePreLoad;
        }
    }

    // special case for max xp...
    protected override void HandleMaxValueChange(int newMaxValue)
    {
        base.HandleMaxValueChange(newMaxValue);
        HandleValueChange(PlayerManager.Health.XP);
    }

    protected override void HandleValueChange(int newValue)
    {
        base.HandleValueChange(newValue);

        // Only rises glow; drops and equal values do not.
        if (newValue > lastValue)
        {
            SetFluidGlow(liquidGlowDuration);
        }
    }

    protected override void HandlePostLoad()
    {
        base.HandlePostLoad();

        if (PlayerManager.PlayerExists)
        {
            HandleMaxValueChange(PlayerManager.Health.XPNeededForNextLevel);
            HandleValueChange(PlayerManager.Health.XP);
            initialized = true;
            // Reuses the last known health maximum so the height is right after loading; the value
            // argument is not read.
            HandleHealthBarChange(0, lastHPMaxVal);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    protected override void InheritedAwake()
    {
        HPBar.OnSectionsRebuilt += HandleHealthBarChange;
    }

    public void HandleHealthBarChange(float val, float maxVal)
    {
        float maxHeight = HPBar.ValueToHeight(maxVal + OffsetFromHPBar, false);
        // Subtracts the bar's own anchored height, so the section height is measured from where
        // this bar starts.
        maxHeight -= cachedRectTransform.anchoredPosition.y;

        SetupSectionsByHeight(maxHeight);

        lastHPMaxVal = maxVal;
        // Glows for twice the normal glow duration after each resize.
        SetFluidGlow(liquidGlowDuration * 2);
    }

    private void OnMaxValueAnimationComplete()
    {

    }
}
