/*
 * Holds DialogueManager's state: the singleton, registered sources by ID, event subscribers, and
 * parsed groups by name and by index. It also holds the three lists an entry moves through, from
 * player to active to displayed. Saved subtitle settings feed subtitleType, which filters what the
 * slots show.
 */
using System.Collections.Generic;
using System.Text;

using UnityEngine;

/// <summary>
/// Handles reading, timing, and displaying subtitles.
/// </summary>
public sealed partial class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// One builder is shared by every GetText call in UpdateDisplayedEntries.
    /// </summary>
    StringBuilder subtitleBuilder = new StringBuilder();

    public bool subtitlesEnabled = true;
    public bool closedCaptionsEnabled = true;

    public double spiderBeatDelay = 1;

    static DialogueManager()
    {
    }

    private static DialogueManager instance;

    private Dictionary<short, SubtitledAudioSource> subtitledAudioSources;

    private Dictionary<int, List<System.Action>> subscribers;

    private Dictionary<string, Srt.EntryGroup> entries;
    
    private Srt.EntryGroup[] entryGroups;

    private List<SubtitlePlayer> subtitlePlayers;
    private List<ActiveEntry> activeEntries;
    private PushUpList<ActiveEntry> displayedEntries;

    private int maxSubtitleCount;

    /// <summary>
    /// Last DSP reading and the game time at which it last changed, both used by UpdateDspCheck.
    /// </summary>
    private double lastDsp = 0;
    private double lastDspChange = 0;
    private bool dspFailed;

    private LocalizationType subtitleType;

    /// <summary>
    /// The saved value is ignored; all three settings are read again.
    /// </summary>
    private void HandleSubtitleTypeChanged(bool value)
    {
        UpdateSubtitleType();
    }

    private void UpdateSubtitleType()
    {
        subtitleType = GetSubtitleType();
        UpdateDisplayedEntries();
    }
}
