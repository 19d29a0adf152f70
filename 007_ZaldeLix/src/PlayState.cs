/*
 * Playback state: stopped, paused or playing; Stopped is the default zero.
 */
namespace ZaldeLix
{
	public enum PlayState { Stopped, Paused, Playing }
}
