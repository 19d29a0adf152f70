// Stand-in for MoreMountains.NiceVibrations.HapticTypes (Nice Vibrations asset): the mobile haptic patterns.
namespace MoreMountains.NiceVibrations
{
	public enum HapticTypes
	{
		Selection,
		Success,
		Warning,
		Failure,
		LightImpact,
		MediumImpact,
		HeavyImpact,
		RigidImpact,
		SoftImpact,
		None
	}
}
