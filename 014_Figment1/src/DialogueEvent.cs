/// <summary>
/// Music and dialogue cues. .srt lines name them exactly (case sensitive), see DialogueEventUtility.
/// </summary>
public enum DialogueEvent
{
    ToothFall,
    ToothEvent,
    TentacleBeat,
    SpiderlingEvent,
    SpiderlingEventHalfTime,
    SpiderQueenEvent,
    SpiderQueenEventSpecial,
    RatEvent,
    PathwayEvent,
    PathwayLightning,
    ClockworkChorusEvent,
    ClockworkMusicEvent,
    HubCutsceneEvent,
    HubBigEvent,
    HubRainDrop,
    FreedomIslesEvent,
    FearofLossEvent,
    MenuEvent,
    MenuHalfTimeEvent,
    MenuVocalBreak,
    Filament,
}
