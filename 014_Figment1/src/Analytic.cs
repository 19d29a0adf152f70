/// <summary>
/// Analytics events sent by AnalyticsManager.
/// </summary>
public enum Analytic
{
    /// <summary>
    /// Error is the first member, value 0, so a default Analytic field reads as Error; values
    /// follow declared order.
    /// </summary>
    Error,
    GameStart,
    GameProgress,
    GameComplete,
    SceneEnter,
    SceneExit,
    LevelUp,
    Death,
    BossDefeated,
    Remembrane,
    AchievementUnlocked,
    MenuVisit,
    MenuSettingModify,
    SocialShare,
    ControllerAttached,
    CheatsActivated,
    IAPTransaction,
}
