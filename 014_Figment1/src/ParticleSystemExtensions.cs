using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// This class provides two important Particle System methods: SafePlay and SafeStop.
/// This is necessary because Unity does not safeguard against double calling the play / stop methods.
/// </summary>
public static class ParticleSystemExtensions
{
	#region Play

	/// <summary>
	/// Calls the Play method on the ParticleSystem only if it exists.
	/// </summary>
	public static bool SafePlay (this ParticleSystem particleSystem, bool withChildren = false)
	{
		// Requirement check
		if (particleSystem != null)
		{
            // A destroyed or missing system is skipped and reports false.
            ParticleSystemHelper.PlayNonAlloc(particleSystem, withChildren);
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Calls the Play method on the ParticleSystem array for every element that exists.
	/// </summary>
	public static bool SafePlay (this ParticleSystem[] particleSystems, bool withChildren = false)
	{
		// True if at least one element was played; an empty or null array returns false.
		bool someSuccess = false;

		if (particleSystems != null)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				// Null elements are handled inside SafePlay, so the loop never throws on a missing
				// entry.
				someSuccess |= particleSystems[i].SafePlay (withChildren);
			}
		}

		return someSuccess;
	}
	
	#endregion

	#region Stop

	/// <summary>
	/// Calls the Stop method on the ParticleSystem only if it exists.
	/// </summary>
	public static bool SafeStop (this ParticleSystem particleSystem, bool withChildren = false)
	{
		// Requirement check
		if (particleSystem != null)
		{
            // Stops emitting only, letting live particles finish instead of clearing them.
            ParticleSystemHelper.StopNonAlloc(particleSystem, withChildren, ParticleSystemStopBehavior.StopEmitting);
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Calls the Stop method on the ParticleSystem array for every element that exists.
	/// </summary>
	public static bool SafeStop (this ParticleSystem[] particleSystems, bool withChildren = false)
	{
        bool someSuccess = false;

		if (particleSystems != null)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				// Null elements are handled inside SafeStop, so the loop never throws on a missing
				// entry.
				someSuccess |= particleSystems[i].SafeStop (withChildren);
			}
		}

		return someSuccess;
	}

	#endregion

	#region Additional Methods

	/// <summary>
	/// Returns true if one particle system is playing within this array.
	/// Nulls are omitted.
	/// </summary>
	public static bool IsAnyPlaying (this ParticleSystem[] particleSystems)
	{
		// Requirement check
		if (particleSystems != null)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				if (particleSystems[i] != null && particleSystems[i].isPlaying)
				{
                    // At least one playing.
                    return true;
				}
			}
		}

		// Not a single one playing.
		return false;
	}

	#endregion
}
