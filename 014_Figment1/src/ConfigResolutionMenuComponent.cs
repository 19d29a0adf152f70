/*
 * Lets the player step through the screen resolutions of the current aspect ratio and stores the
 * chosen one as a string config value. The first activation groups Screen.resolutions by aspect
 * ratio. Each activation then adds the saved resolution to its group, sorts every group and finds
 * the saved entry's index. Changing CurrentAspectRatio jumps to the last entry of that group,
 * while left and right step within the group and stop at its ends.
 */
using ZaldeLix.Persistence;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public sealed class ConfigResolutionMenuComponent : ConfigMenuComponent
{
    [SerializeField]
    [ReadOnly]
    private FigmentConfiguration.AspectRatio currentAspectRatio;

    public TextMeshProUGUI selectionText;
    private Dictionary<FigmentConfiguration.AspectRatio, List<Resolution>> ratioLookup = new Dictionary<FigmentConfiguration.AspectRatio, List<Resolution>>();

    public ControlledAudioSourceClip selectorRight;
    public ControlledAudioSourceClip selectorLeft;

    private ValueStore<string> configuration;

    private bool initialized;

    private int selected;
    public int Selected {
        get { return selected; }
        set {
            selected = value;
            // Writes the resolution to the string store through ResolutionWrapper. The index must
            // be valid for the current ratio's list, or the list indexer throws.
            ResolutionWrapper resolution = new ResolutionWrapper(ratioLookup[currentAspectRatio][value]);
            configuration.Value = resolution;
            UpdateVisuals();
        }
    }

    public bool HasRatio(FigmentConfiguration.AspectRatio ratio) {
        return ratioLookup.ContainsKey(ratio);
    }

    public FigmentConfiguration.AspectRatio CurrentAspectRatio {
        get { return currentAspectRatio; }
        set {
            currentAspectRatio = value;
            // The lists are sorted ascending by width, then height, then refresh rate, so the last
            // entry is the widest mode of that ratio. The ratio must have a list, which HasRatio
            // checks.
            List<Resolution> resolutions = ratioLookup[currentAspectRatio];
            Selected = resolutions.Count - 1;
        }
    }

    private void AddRatio(FigmentConfiguration.AspectRatio ratio, Resolution Resolution) {
        // A ratio gets its list on its first resolution, and equal Resolution values are stored
        // only once.
        if (!ratioLookup.ContainsKey(ratio)) {
            ratioLookup[ratio] = new List<Resolution>();
        }

        if (!ratioLookup[ratio].Contains(Resolution)) {
            ratioLookup[ratio].Add(Resolution);
        }
    }

    private void Initialize()
    {
        if (!initialized) {
            configuration = Config as ValueStore<string>;
            foreach (var r in Screen.resolutions) {
                // Entries with a refresh rate of 0 are left out of the lists.
                if (r.refreshRate == 0) {
                    // This is not a normal resolution, it's a maximum
                }
                else {
                    AddRatio(GetRatio(r), r);
                }
            }

            this.initialized = true;
        }

        // Runs on every activation. The saved resolution is re-read and added to its ratio's list,
        // so a saved mode that Screen.resolutions lacks still appears and gets an index.
        Resolution current = new ResolutionWrapper(configuration);
        this.currentAspectRatio = GetRatio(current);
        this.AddRatio(currentAspectRatio, current);

        // Order resolution lists
        foreach (var key in ratioLookup.Keys.ToList()) {
            // Re-sorted on every activation because the saved entry may have been appended at the
            // end.
            ratioLookup[key] = ratioLookup[key].OrderBy(r => r.width)
                                               .ThenBy(r => r.height)
                                               .ThenBy(r => r.refreshRate)
                                               .ToList();
        }

        this.selected = ratioLookup[currentAspectRatio].IndexOf(current);
    }

    private FigmentConfiguration.AspectRatio GetRatio(Resolution res) {
        // The tolerance widens in steps of 0.02 while below 0.2. At each step the targets are
        // checked in the order 16:9, 16:10, 4:3, 21:9. For example, 1920×1080 gives 1.7778, which
        // matches 16:9 once the tolerance reaches 0.02. A square 1.0 is too far from every target
        // and becomes Other.
        float ratio = (float)res.width / res.height;
        for (float threshold = 0; threshold < .2f; threshold += 0.02f) {
            if (ApproximateFloat(ratio, 1.77f, threshold)) {
                return FigmentConfiguration.AspectRatio.Aspect16_9;
            }
            else if (ApproximateFloat(ratio, 1.6f, threshold)) {
                return FigmentConfiguration.AspectRatio.Aspect16_10;
            }
            else if (ApproximateFloat(ratio, 1.33f, threshold)) {
                return FigmentConfiguration.AspectRatio.Aspect4_3;
            }
            else if (ApproximateFloat(ratio, 2.37f, threshold)) {
                return FigmentConfiguration.AspectRatio.Aspect21_9;
            }
        }

        return FigmentConfiguration.AspectRatio.Other;
    }

    private bool ApproximateFloat(float a, float b, float threshold = 0.12f)
    {
        // Inclusive absolute difference, so a difference equal to the threshold still matches.
        return Mathf.Max(a, b) - Mathf.Min(a, b) <= threshold;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        this.Initialize();
        UpdateVisuals();
    }

    protected override void UpdateVisuals(bool instant = false)
    {
        base.UpdateVisuals(instant);
        Resolution resolution = new ResolutionWrapper(configuration);
        currentAspectRatio = GetRatio(resolution);
        // The ratio is re-derived from the stored value on each refresh, so readers of
        // CurrentAspectRatio follow the stored resolution. The text reads, for example, "1920×1080
        // 60Hz".
        string resText = string.Format("{0}×{1} {2}Hz", resolution.width, resolution.height, resolution.refreshRate);
        selectionText.SetText(resText);
    }

    public override void OnButtonClick()
    {
        base.OnButtonClick();
        Advance(true);
        EventSystem.current.SetSelectedGameObject(this.gameObject);
    }

    public void Advance(bool right)
    {
        // UpdateVisuals can change the ratio without touching selected, so selected is clamped to
        // the list first. Steps then stop at both ends instead of wrapping; for example, right on
        // the last of 4 entries stays at index 3.
        int topIndex = ratioLookup[currentAspectRatio].Count - 1;
        if (selected > topIndex) {
            selected = topIndex;
        }
        int nextSelected = selected + (right ? 1: -1);
        nextSelected = nextSelected > topIndex ? topIndex : nextSelected;
        nextSelected = nextSelected < 0 ? 0 : nextSelected;

        if (right) {
            selectorRight.SafePlay();
        }
        else {
            selectorLeft.SafePlay();
        }

        // Assigns through the property, which writes the store and refreshes the text even when
        // the index did not move.
        Selected = nextSelected; 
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
}
