/*
 * Identifiable state that also reports its IIdentifiableStateType behaviour type.
 */
using ZaldeLix.State;

namespace ZaldeLix.Identifiable
{
    public interface IIdentifiableState : IIdentifiable, IState
    {
        IIdentifiableStateType StateBehaviourType { get; }
    }
}
