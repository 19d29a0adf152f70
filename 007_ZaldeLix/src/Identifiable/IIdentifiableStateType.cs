/*
 * Behaviour kinds for identifiable states, from Normal through Managed.
 */
namespace ZaldeLix.Identifiable
{
    public enum IIdentifiableStateType
    {
        Normal,
        NoSaveState,
        NoSaveStateAndNoIdentifier,
        Managed
    }
}
