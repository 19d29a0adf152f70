/*
 * Loads every subtitle file under Resources/Dialogue/Srt, tracks which registered audio sources
 * are playing a subtitled clip, fires dialogue events at the timestamps in those files, and fills
 * the in-game subtitle slots. A SubtitledAudioSource registers by ID and calls PlaySubtitle, which
 * pairs it with the entry group named after its clip. Each Update advances those players, fires
 * events crossed since the last frame, collects entries whose span covers playback, and moves them
 * by priority into a fixed number of displayed slots. Other objects subscribe to events by enum
 * value and can ask when an event will next occur on the DSP clock. GetState and SetState
 * serialize the player list.
 */
using ZaldeLix;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

using System;
using System.Collections.Generic;
using ZaldeLix.LegacyManagers;

using static DialogueManager.ActiveEntry;

using IListExtensions = ListExtensions;
using ZaldeLix.Audio;

/// <summary>
/// Handles reading, timing, and displaying subtitles.
/// </summary>
[ScriptOrder(-500)]
public sealed partial class DialogueManager : MonoBehaviour
{
    /// <summary>
    /// Lazy accessor: it finds or creates the manager and initializes it on first use, so callers
    /// do not get null.
    /// </summary>
    public static DialogueManager Instance { get { EnsureExistence(); return instance; } }
    public static bool HasInstance { get { return instance != null; } }

    /// <summary>
    /// Reuses a manager already in the scene or creates a GameObject for one, then runs Initialize
    /// immediately instead of waiting for Start.
    /// </summary>
    public static void EnsureExistence()
    {
        if (instance != null)
            return;

        var component = FindObjectOfType<DialogueManager>();

        if (component == null)
        {
            var managerObject = new GameObject("DialogueManager", typeof(DialogueManager));
            component = managerObject.GetComponent<DialogueManager>();
        }

        instance = component;
        component.Initialize();
    }

    public bool debugEvents;

    /// <summary>
    /// When EnsureExistence already set instance to this component, neither branch runs. For a
    /// second manager, only the component is destroyed, not its GameObject.
    /// </summary>
    private void Start()
    {
        if (instance == null)
        {
            instance = this;
            Initialize();
        }
        else if (instance != this)
        {
            UnityExtensions.Warning(this, "Multiple Dialogue Managers in scene.");
            Destroy(this);
        }

        // Seeds the DSP stall check so that UpdateDspCheck measures from this moment.
        lastDsp = DeprecatedAudioManager.DspTime;
        lastDspChange = Time.time;
    }

    private void Initialize()
    {
        transform.parent = ManagerRoot.SceneRoot;

        //Purge and load new DLGS
        LoadDialogue();

        // The number of UI subtitle slots fixes how many entries can be displayed at once.
        maxSubtitleCount = IngameUIManager.Subtitles.Count;

        subtitledAudioSources = new Dictionary<short, SubtitledAudioSource>();
        subscribers = new Dictionary<int, List<Action>>();
        subtitlePlayers = new List<SubtitlePlayer>();
        activeEntries = new List<ActiveEntry>();
        displayedEntries = new PushUpList<ActiveEntry>();

        // Saving any of the three subtitle settings recomputes the type filter and redraws the
        // slots.
        SaveManager.Configuration.SubtitlesDialogue.OnValueSaved += HandleSubtitleTypeChanged;
        SaveManager.Configuration.SubtitlesSongs.OnValueSaved += HandleSubtitleTypeChanged;
        SaveManager.Configuration.SubtitlesClosedCaptions.OnValueSaved += HandleSubtitleTypeChanged;

        UpdateSubtitleType();
    }

    private LocalizationType GetSubtitleType()
    {
        var config = SaveManager.Configuration;
        // Combines the enabled settings into a flag set; with songs and closed captions on and
        // dialogue off, the result is Song | ClosedCaption.
        return 0
            | (config.SubtitlesSongs ? LocalizationType.Song : 0)
            | (config.SubtitlesDialogue ? LocalizationType.Text : 0)
            | (config.SubtitlesClosedCaptions ? LocalizationType.ClosedCaption : 0)
            ;
    }

    private void LoadDialogue()
    {
        var assets = Resources.LoadAll<TextAsset>("Dialogue/Srt");

        // Sorting by name makes each group's Identifier its index in this array.
        // ReadSubtitlePlayer uses that index to find groups read from the stream, so the writing
        // and reading sides must load the same assets in the same order.
        Array.Sort(assets, (a, b) =>
            a.name.CompareTo(b.name));

        entries = new Dictionary<string, Srt.EntryGroup>();

        entryGroups = new Srt.EntryGroup[assets.Length];

        for (int i = 0; i < assets.Length; i++)
        {
            var asset = assets[i];
            var entryGroup = Srt.Parser.ReadGroup(asset.name, asset.text);

            // A failed parse leaves a null slot so that later indices stay aligned.
            entryGroups[i] = entryGroup;

            if (entryGroup != null)
            {
                entryGroup.Identifier = i;
                // Dictionary.Add throws if two groups parse with the same name.
                entries.Add(entryGroup.Name, entryGroup);
            }
            else
            {
                LogWarning("Srt \"{0}\" could not be parsed.", asset.name);
            }
        }
    }

    /// <summary>
    /// Handlers are keyed by the event's integer value; adding the same handler twice makes it run
    /// twice per event.
    /// </summary>
    public void AddSubscriber(Action handler, DialogueEvent dialogueEvent)
    {
        List<Action> handlers;
        if (!subscribers.TryGetValue((int)dialogueEvent, out handlers))
        {
            handlers = new List<Action>();
            subscribers.Add((int)dialogueEvent, handlers);
        }

        handlers.Add(handler);
    }

    public static bool RemoveSubscriber(Action handler, DialogueEvent dialogueEvent)
    {
        // Returns false when no manager exists instead of creating one through Instance.
        return HasInstance && Instance.RemoveSubscriberInternal(handler, dialogueEvent);
    }

    private bool RemoveSubscriberInternal(Action handler, DialogueEvent dialogueEvent)
    {
        List<Action> handlers;
        // List.Remove drops only the first matching handler.
        return subscribers.TryGetValue((int)dialogueEvent, out handlers) && handlers.Remove(handler);
    }

    public static void Register(SubtitledAudioSource audioSource)
    {
        Instance.RegisterInternal(audioSource);
    }

    private void RegisterInternal(SubtitledAudioSource audioSource)
    {
        // On an ID collision the first source keeps the slot and the new one is only reported.
        if (subtitledAudioSources.ContainsKey(audioSource.Identifier))
            UnityExtensions.Error(this, "Audio sources {0} and {1} are attempting to register with the same id ({2}).", subtitledAudioSources[audioSource.Identifier].name, audioSource.name, audioSource.Identifier);
        else
            subtitledAudioSources.Add(audioSource.Identifier, audioSource);
    }

    public static void PlaySubtitle(SubtitledAudioSource audioSource)
    {
        Instance.PlaySusbtitleInternal(audioSource);
    }

    public static void StopSubtitle(SubtitledAudioSource audioSource)
    {
        Instance.StopSubtitleInternal(audioSource);
    }

    private void PlaySusbtitleInternal(SubtitledAudioSource audioSource)
    {
        Srt.EntryGroup entryGroup;
        // Clips without a matching subtitle file are ignored; calling this twice for one source
        // adds two players.
        if (!entries.TryGetValue(audioSource.ClipName, out entryGroup))
            return;

        var player = new SubtitlePlayer(audioSource, entryGroup);

        subtitlePlayers.Add(player);
    }

    private void StopSubtitleInternal(SubtitledAudioSource audioSource)
    {
        // && stops at the first false, so the active and displayed lists are searched only after
        // an earlier removal succeeded. The slots are redrawn only when all three removals found
        // something.
        if (RemoveSubtitlePlayer(audioSource) && RemoveActiveEntry(audioSource) && RemoveDisplayedEntry(audioSource))
            UpdateDisplayedEntries();
    }

    private bool RemoveSubtitlePlayer(SubtitledAudioSource audioSource)
    {
        bool removed = false;
        for (int i = 0; i < subtitlePlayers.Count; i++)
        {
            if (subtitlePlayers[i].SubtitledAudioSource != audioSource)
                continue;
            // Stepping i back revisits the index that the next item shifted into, so consecutive
            // matches are all removed.
            subtitlePlayers.RemoveAt(i--);
            removed = true;
        }
        return removed;
    }

    private bool RemoveActiveEntry(SubtitledAudioSource audioSource)
    {
        bool removed = false;
        for (int i = 0; i < activeEntries.Count; i++)
        {
            if (activeEntries[i].AudioSource != audioSource)
                continue;
            activeEntries.RemoveAt(i--);
            removed = true;
        }
        return removed;
    }

    private bool RemoveDisplayedEntry(SubtitledAudioSource audioSource)
    {
        bool removed = false;
        for (int i = 0; i < displayedEntries.BackingCount; i++)
        {
            // The push-up list can hold empty slots up to BackingCount; those are skipped.
            if (!displayedEntries[i].HasValue)
                continue;

            if (displayedEntries[i].Value.AudioSource != audioSource)
                continue;

            displayedEntries.RemoveAt(i--);
            removed = true;
        }
        return removed;
    }

    /// <summary>
    /// Order matters. Players are advanced first so that events fire and new active entries exist.
    /// Finished displayed entries are then purged, active entries are reconciled only if something
    /// changed, and the UI is redrawn last.
    /// </summary>
    private void Update()
    {
        UpdateDspCheck();

        bool changed = false;

        bool newEntries = UpdateSubtitlePlayers();
        changed |= PurgeDisplayedEntries();

        if (changed || newEntries)
            changed |= UpdateActiveEntries();

        if (changed)
            UpdateDisplayedEntries();
    }

    /// <summary>
    /// Check if DSP is currently active.
    /// </summary>
    private void UpdateDspCheck()
    {
        // Once set, the flag stays on and the check stops running.
        if (dspFailed)
            return;

        var dsp = DeprecatedAudioManager.DspTime;

        var time = Time.time;

        if (dsp != lastDsp)
        {
            lastDspChange = time;
            lastDsp = dsp;
        }
        else if (time - lastDspChange > 0.5f)
        {
            dspFailed = true;
        }
    }

    /// <summary>
    /// Returns the DSP time at which the earliest upcoming entry carrying this event starts, across
    /// all playing sources. Returns null if no such entry falls at or after leastTime.
    /// </summary>
    public double? GetNextEventTime(DialogueEvent dialogueEvent, double leastTime = double.NegativeInfinity)
    {
        var dsp = DeprecatedAudioManager.DspTime;

        double time = double.PositiveInfinity;

        for (int i = 0; i < subtitlePlayers.Count; i++)
        {
            var player = subtitlePlayers[i];

            //Skip any non-playing players
            if (!player.SubtitledAudioSource.IsPlaying)
                continue;

            var cachedTime = player.SubtitledAudioSource.CachedTime;

            var entries = player.EntryGroup.Entries;

            foreach (var entry in entries)
            {
                // Maps clip time to DSP time: with DSP 100, a cached clip time of 3 and an entry
                // at 5, the event is expected at DSP 102.
                double entryTime = dsp + entry.From - cachedTime;

                // Entries already passed in the clip are excluded.
                if (entry.From >= cachedTime && entryTime >= leastTime && entry.Contains(dialogueEvent))
                    time = Math.Min(entryTime, time);
            }
        }

        if (time == double.PositiveInfinity)
            return null;

        return time;
    }

    public double? GetNextSpiderBeat(double leastTime = double.NegativeInfinity)
    {
        // Rounds the later of now and leastTime up to a multiple of spiderBeatDelay. With a delay
        // of 1, DSP 3.2 gives 4 and DSP 4.0 gives 4.
        return Math.Ceiling(Math.Max(DeprecatedAudioManager.DspTime, leastTime) / spiderBeatDelay) * spiderBeatDelay;
    }

    /// <summary>
    /// Updates the subtitle players
    /// </summary>
    /// <returns>True if at least one new entry was found.</returns>
    private bool UpdateSubtitlePlayers()
    {
        bool newEntries = false;

        for (int i = 0; i < subtitlePlayers.Count; i++)
        {
            var player = subtitlePlayers[i];

            //Remove stopped audio sources
            if (player.SubtitledAudioSource.PlayState == ZaldeLix.PlayState.Stopped)
            {
                subtitlePlayers.RemoveAt(i--);
                newEntries = true;
                continue;
            }

            var time = player.SubtitledAudioSource.CachedTime;

            var entries = player.EntryGroup.Entries;

            for (int j = 0; j < entries.Count; j++)
            {
                var activeEntry = new ActiveEntry(player.SubtitledAudioSource, entries, j);

                var entry = activeEntry.Entry;

                //Trigger events which were between last DSP and this DSP
                if (player.SubtitledAudioSource.IsPlaying)
                {
                    // Fires entries starting in [LastTime, time). When the clip has looped and
                    // time is below LastTime, IsTimeBetween wraps: LastTime 9 and time 1 fire
                    // entries at 9.5 and 0.5 but not at 5.
                    if (IsTimeBetween(entry.From, player.LastTime, time))
                        InvokeEvents(ref entry);
                }

                if (ShouldDisplayEntry(ref entry, player.SubtitledAudioSource))
                {
                    // An entry already in the active list is not added again, so it counts as new
                    // only once.
                    if(!IListExtensions.AOTContains(activeEntries, ref activeEntry))
                    {
                        activeEntries.Add(activeEntry);
                        newEntries = true;
                    }
                }
            }

            player.LastTime = time;
            // SubtitlePlayer is a struct, so the updated copy must be written back or LastTime
            // would be lost.
            subtitlePlayers[i] = player;
        }

        if (newEntries)
            activeEntries.SelectionSort();

        return newEntries;
    }

    private void InvokeEvents(ref Srt.Entry entry)
    {
        // Events crossed while paused are dropped, not deferred, because the player's LastTime
        // still advances.
        if (TimeManager.IsPaused)
            return;

        for (int i = 0; i < entry.Events.Count; i++)
        {
            if (debugEvents)
                Debug.Log(entry.Events[i]);

            List<Action> handlers;
            // Events with no subscribers are skipped; handlers run in the order they were added.
            if (subscribers.TryGetValue((int)entry.Events[i], out handlers))
            {
                for (int j = 0; j < handlers.Count; j++)
                {
                    handlers[j]();
                }
            }
        }
    }

    private static bool ShouldDisplayEntry(ref ActiveEntry entry)
    {
        var selectedEntry = entry.Entry;

        return ShouldDisplayEntry(ref selectedEntry, entry.AudioSource);
    }

    /// <summary>
    /// An entry shows only if it has text, its source is playing, it has an end time, and the
    /// cached clip time falls within its span.
    /// </summary>
    private static bool ShouldDisplayEntry(ref Srt.Entry entry, SubtitledAudioSource audioSource)
    {
        if (entry.Strings.Count <= 0)
            return false;

        if (!audioSource.IsPlaying)
            return false;

        if (entry.To == null)
            return false;

        return IsTimeBetween(audioSource.CachedTime, entry.From, entry.To.Value);
    }

    /// <summary>
    /// Half-open range, with from inclusive and to exclusive. When from is greater than to the
    /// range wraps, so value counts if it is at or after from or before to. Equal bounds never
    /// match.
    /// </summary>
    private static bool IsTimeBetween(double value, double from, double to)
    {
        if (value >= from && value < to)
            return true;

        if (value >= from && from > to)
            return true;

        if (value < to && from > to)
            return true;

        return false;
    }

    private bool PurgeDisplayedEntries()
    {
        bool changed = false;

        for (int i = 0; i < displayedEntries.BackingCount; i++)
        {
            if (!displayedEntries[i].HasValue)
                continue;

            var entry = displayedEntries[i].Value;

            if (ShouldDisplayEntry(ref entry))
                continue;

            displayedEntries.RemoveAt(i--);
            changed = true;
        }

        return changed;
    }

    private bool UpdateActiveEntries()
    {
        bool changed = false;

        for (int i = 0; i < activeEntries.Count; i++)
        {
            var entry = activeEntries[i];

            if (ShouldDisplayEntry(ref entry))
            {
                if (!displayedEntries.Contains(entry))
                {
                    // When every slot is taken, the entry gets in only by evicting a displayed
                    // entry with a larger priority value. If none exists the loop stops, leaving
                    // the rest of the list unchecked this frame.
                    if (displayedEntries.Count >= maxSubtitleCount && !RemoveOneLessImportant(entry.AudioSource.priority, displayedEntries))
                        break;

                    displayedEntries.Add(entry);
                    changed = true;
                }
            }
            else
            {
                activeEntries.RemoveAt(i--);
                changed = true;
            }
        }

        return changed;
    }

    private bool RemoveOneLessImportant(double targetPriority, PushUpList<ActiveEntry> entries)
    {
        double priority;
        int index;

        GetMinPriorityIndex(entries, out priority, out index);

        // A displayed entry is evicted only if its priority number is strictly greater than the
        // newcomer's.
        if (priority > targetPriority)
        {
            entries.RemoveAt(index);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the displayed entry with the largest priority value. With every slot empty, index
    /// stays -1 and priority stays double.MinValue, which RemoveOneLessImportant never treats as
    /// removable.
    /// </summary>
    private bool GetMinPriorityIndex(PushUpList<ActiveEntry> entries, out double priority, out int index)
    {
        priority = double.MinValue;
        index = -1;

        for (int i = 0; i < entries.BackingCount; i++)
        {
            if (!entries[i].HasValue)
                continue;

            if (entries[i].Value.AudioSource.priority > priority)
            {
                priority = entries[i].Value.AudioSource.priority;
                index = i;
            }
        }

        return index >= 0;
    }

    private void UpdateDisplayedEntries()
    {
        // Writes every UI slot and clears those with no entry. Text is built in the shared
        // subtitleBuilder and filtered by the current subtitle type.
        for (int i = 0; i < maxSubtitleCount; i++)
        {
            if (displayedEntries[i].HasValue)
                IngameUIManager.Subtitles[i] = displayedEntries[i].Value.Entry.GetText(subtitleBuilder, subtitleType);
            else
                IngameUIManager.Subtitles[i] = null;
        }
    }

    #region Network

    private void LogWarning(string format, params object[] args)
    {
        UnityExtensions.Warning(this, "[DialogueManager] " + string.Format(format, args));
    }

    /// <summary>
    /// Replaces the player list from the stream; the next Update rebuilds active and displayed
    /// entries, and redrawing now clears the slots.
    /// </summary>
    public void SetState(IReader reader)
    {
        subtitlePlayers.Clear();
        activeEntries.Clear();
        displayedEntries.Clear();

        // The count is a single byte, matching WriteByte in GetState.
        var count = reader.ReadByte();

        for (int i = 0; i < count; i++)
        {
            var player = ReadSubtitlePlayer(reader);

            if (player != null)
                subtitlePlayers.Add(player.Value);
        }

        UpdateDisplayedEntries();
    }

    private SubtitlePlayer? ReadSubtitlePlayer(IReader reader)
    {
        var subtitledAudioSourceId = reader.ReadInt16();

        SubtitledAudioSource subtitledAudioSource;
        if (!subtitledAudioSources.TryGetValue(subtitledAudioSourceId, out subtitledAudioSource))
        {
            UnityExtensions.Error(this, "Subtitled audiosource with ID: {0} was not found.", subtitledAudioSourceId);
            // The unknown player's group ID and time are still read, so the stream stays aligned
            // for the next record.
            reader.ReadInt32();
            reader.ReadDouble();
            return null;
        }

        var entryGroupId = reader.ReadInt32();

        // The group ID is an index into the name-sorted array built by LoadDialogue.
        var entryGroup = entryGroups[entryGroupId];

        var player = new SubtitlePlayer(subtitledAudioSource, entryGroup);

        player.LastTime = reader.ReadDouble();

        return player;
    }

    public void GetState(IWriter writer)
    {
        writer.WriteByte(subtitlePlayers.Count);

        for (int i = 0; i < subtitlePlayers.Count; i++)
            WriteSubtitlePlayer(subtitlePlayers[i], writer);
    }

    private static void WriteSubtitlePlayer(SubtitlePlayer player, IWriter writer)
    {
        // Field order and types must match the reads in ReadSubtitlePlayer.
        writer.Write(player.SubtitledAudioSource.Identifier);
        writer.Write(player.EntryGroup.Identifier);
        writer.Write(player.LastTime);
    }
    #endregion
}
