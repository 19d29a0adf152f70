using UnityEngine;

namespace ZaldeLix.Identifiable
{
	public static class ParticlePropertiesExtensions
	{
		/// <summary>
		/// Returns True if any of the flags in particleProperty are present in the mask.
		/// </summary>
		/// <param name="mask">the mask to check</param>
		/// <param name="particleProperty">the particle properties to check</param>
		/// <returns>True if the mask contains any of the flags in particleProperty, False otherwise.</returns>
		public static bool Contains(this ParticleProperty mask, ParticleProperty particleProperty)
		{
			// True if any flag overlaps, not only when all of them are present; an empty
			// particleProperty always returns false.
			return (mask & particleProperty) != 0;
		}
	}
}
