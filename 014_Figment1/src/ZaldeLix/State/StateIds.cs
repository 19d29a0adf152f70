using ZaldeLix.Identifiable;

namespace ZaldeLix.State
{
    /// <summary>
    /// State types by kind of entity; both register and save (Normal).
    /// </summary>
    public static class StateIds
    {
        public static class EntityType
        {
            public const IIdentifiableStateType Basic = IIdentifiableStateType.Normal;
            public const IIdentifiableStateType Player = IIdentifiableStateType.Normal;
        }
    }
}
