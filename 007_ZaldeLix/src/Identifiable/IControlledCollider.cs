/*
 * ColliderState is disabled, enabled as collider or enabled as trigger; Disabled is zero, the
 * default.
 */
namespace ZaldeLix.Identifiable
{
    public enum ColliderState
    {
        Disabled = 0,
        EnabledCollider = 1,
        EnabledTrigger = 2,
    }

	public interface IControlledCollider : IController, IEnableable
	{
		ColliderState GetColliderState ();
		void SetColliderState (ColliderState colliderState);
	}
}
