/*
 * Music and sound-effect volume levels that AudioManager.Initialize applies to its sources.
 */
namespace Brivono.Launcher
{
	public struct AudioVolumes
	{
		public float Music { get; set; }
		public float Sfx { get; set; }
	}
}
