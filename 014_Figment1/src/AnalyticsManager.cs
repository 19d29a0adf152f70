/*
 * Sends gameplay events, achievement unlocks and logged errors to Unity Analytics. All event
 * parameters are assembled in a single shared info dictionary that each send clears first.
 * SendCustom throttles each event type to one dispatch per half second of unscaled time. Error
 * logs are throttled per distinct message, with a 30-second gap. The static constructor seeds the
 * throttle table and subscribes to Unity's log callback before any other member runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public static class AnalyticsManager
{
    static readonly Dictionary<string, object> info;
    static readonly Dictionary<int, float> lastDispatch;
    static readonly Dictionary<string, float> lastError;

    const float MIN_TIME_BETWEEN = .5f;
    const float MIN_TIME_BETWEEN_ERRORS = 30; //One per 30 seconds

    static AnalyticsManager()
    {
        info = new Dictionary<string, object>(32);
        lastDispatch = new Dictionary<int, float>(32);
        lastError = new Dictionary<string, float>(32);
        foreach (Analytic type in Enum.GetValues(typeof(Analytic)))
        {
            // Seeding with -1 means each type's first event passes the half-second check, since
            // currentTime - (-1) is at least 1.
            lastDispatch[(int)type] = -1;
        }

        Application.logMessageReceived += OnLogMessageReceived;
    }

    /// <summary>
    /// Maps each known event type to its snake_case event name; any other value is sent under its
    /// enum name.
    /// </summary>
    static string Name(this Analytic type)
    {
        switch (type)
        {
            case Analytic.Error: return "script_error";
            case Analytic.GameComplete: return "game_complete";
            case Analytic.BossDefeated: return "boss_defeated";
            case Analytic.Death: return "death";
            case Analytic.Remembrane: return "remembrane";
            case Analytic.MenuVisit: return "menu_visit";
            case Analytic.MenuSettingModify: return "menu_setting_modify";
            case Analytic.GameProgress: return "game_progress";
            case Analytic.AchievementUnlocked: return "achievement_unlocked";
            case Analytic.GameStart: return "game_start";
            case Analytic.SceneEnter: return "scene_enter";
            case Analytic.SceneExit: return "scene_exit";
            case Analytic.LevelUp: return "level_up";
            case Analytic.SocialShare: return "social_share";
            case Analytic.ControllerAttached: return "controller_attached";
            case Analytic.CheatsActivated: return "cheats_activated";
            default: return type.ToString();
        }
    }

    /// <summary>
    /// Adds scene, whole-second timers and language to info. Position and health are removed when
    /// no player exists, so values from an earlier event do not linger.
    /// </summary>
    static void SetGeneric()
    {
        if (!Application.isPlaying)
        {
            return;
        }
        info["current_scene"] = SceneManager.Scene;
        info["time_in_scene"] = ((int)Time.timeSinceLevelLoad).ToString();
        info["total_time"] = ((int)Time.time).ToString();
        if (PlayerManager.HasInstance && PlayerManager.PlayerExists)	
        {
            Vector3 position = PlayerManager.Position;
            info["position"] = FormattableString.Invariant($"{position.x:F}, {position.y:F}, {position.z:F}");
            info["health"] = $"{PlayerManager.Health.Health}";
            info["max_health"] = $"{PlayerManager.Health.maxHealth}";
        }
        else
        {
            info.Remove("position");
            info.Remove("health");
        }
        info["language"] = SaveManager.Configuration.Language.Value;
    }

    /// <summary>
    /// The keyed overloads send only the given pairs, without the generic context that the
    /// parameterless overload adds.
    /// </summary>
    public static void SendEvent(Analytic type, (string Key, object Value) kv)
    {
        info.Clear();
        info[kv.Key] = kv.Value;
        SendCustom(type);
    }

    public static void SendEvent(Analytic type, (string Key, object Value) kv, (string Key, object Value) kv2)
    {
        info.Clear();
        info[kv.Key] = kv.Value;
        info[kv2.Key] = kv2.Value;
        SendCustom(type);
    }

    public static void SendEvent(Analytic type, (string Key, object Value) kv, (string Key, object Value) kv2, (string Key, object Value) kv3)
    {
        info.Clear();
        info[kv.Key] = kv.Value;
        info[kv2.Key] = kv2.Value;
        info[kv3.Key] = kv3.Value;
        SendCustom(type);
    }

    public static void SendEvent(Analytic type)
    {
        info.Clear();
        SetGeneric();
        SendCustom(type);
    }

    /// <summary>
    /// Events inside the throttle window are dropped, not queued. Example: a dispatch at 10.0
    /// blocks the same type until the unscaled time passes 10.5.
    /// </summary>
    static void SendCustom(Analytic type)
    {
        if(!Application.isPlaying)
        {
            return;
        }

        float currentTime = Time.unscaledTime;
        float lastDispatchTime = lastDispatch[(int)type];
        if (currentTime - lastDispatchTime > MIN_TIME_BETWEEN)
        {
            lastDispatch[(int)type] = currentTime;
            AnalyticsEvent.Custom(type.Name(), info);
        }
    }

    /// <summary>
    /// Subscribed to AchievementManager's change event. It reports an unlock for any change whose
    /// achievement is complete at that moment.
    /// </summary>
    public static void OnAchievementChanged(Achievement ach)
    {
        if(!ach.IsAchieved)
        {
            return;
        }
        AnalyticsEvent.AchievementUnlocked(ach.name);
    }

    /// <summary>
    /// Calls AnalyticsEvent.Custom directly, so errors skip SendCustom's per-type throttle and use
    /// only the per-message one. lastError keeps one entry per distinct message text.
    /// </summary>
    static void OnLogMessageReceived(string condition, string stacktrace, LogType type)
    {
        if(type != LogType.Error)
        {
            return; //We are only interested in errors
        }

        float currentTime = Time.unscaledTime;
        if (!lastError.TryGetValue(condition, out float lastErrorTime) || currentTime - lastErrorTime > MIN_TIME_BETWEEN_ERRORS)
        {
            lastError[condition] = currentTime;
            info.Clear();
            SetGeneric();
            info["log"] = condition;
            AnalyticsEvent.Custom(Analytic.Error.Name(), info);
        }
    }

    /// <summary>
    /// value is a byte, so the check stops only zero.
    /// </summary>
    public static void OnVariableChanged(Variable variable, byte value)
    {
        if(value <= 0)
        {
            return; //We are only interested in positive events
        }

        switch(variable)
        {
            case Variable.PlagueDefeated:
                SendEvent(Analytic.BossDefeated, ("name", "Plague"));
                break;
            case Variable.SpiderQueenDefeated:
                SendEvent(Analytic.BossDefeated, ("name", "Spider Queen"));
                break;
            // This variable counts as both a boss defeat and game completion, so two events are
            // sent.
            case Variable.PhoneDefeatState:
                SendEvent(Analytic.BossDefeated, ("name", "Fear of Loss"));
                SendEvent(Analytic.GameComplete);
                break;
        }
    }

    /// <summary>
    /// next_scene is set before SetGeneric, which never removes it.
    /// </summary>
    public static void OnSceneExit(SceneManager.SceneTransition currentSceneTransition)
    {
        info.Clear();
        info["next_scene"] = currentSceneTransition.To.Name;
        SetGeneric();
        SendCustom(Analytic.SceneExit);
    }
}
