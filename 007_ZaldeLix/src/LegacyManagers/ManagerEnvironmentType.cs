/*
 * Scope of a legacy manager: per scene or global.
 */
namespace ZaldeLix.LegacyManagers
{
    public enum ManagerEnvironmentType
    {
        Scene,
        Global,
    }
}
