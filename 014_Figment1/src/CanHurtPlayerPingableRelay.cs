/// <summary>
/// Ping relay that only works when the player can recieve damage.
/// </summary>
public sealed class CanHurtPlayerPingableRelay : PingableRelay
{


	//public
	public bool ignoreDodge = false;

	//protected
	protected override void SetTargetsPinged(bool activated, float animationDelay)
	{
		//We only accept pings when the player can be damaged
		if (PlayerManager.Health.CanBeHit)
		{
			// With ignoreDodge false, pings are dropped while the player dodges.
			if( ignoreDodge || !PlayerManager.InState(PlayerState.Dodging))
			{
				base.SetTargetsPinged(activated, animationDelay);
			}
		}
	}
}
