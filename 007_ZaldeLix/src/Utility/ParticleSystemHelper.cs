using UnityEngine;

namespace ZaldeLix.Utility
{
	/// <summary>
	/// Thin extension wrappers that pass their arguments straight to the ParticleSystem method of
	/// the same name, with children included by default.
	/// </summary>
	public static class ParticleSystemHelper
	{
		#region Methods
		/// <summary>
		/// Simulate particle system and all children non alloc
		/// </summary>
		/// <param name="particles">Target Particle System</param>
		public static void SimulateNonAlloc(this ParticleSystem particles, float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
		{
			// Restart and fixedTimeStep both default to true, so every call restarts the
			// simulation from the start and runs it for t seconds.
			particles.Simulate(t, withChildren, restart, fixedTimeStep);
		}

		/// <summary>
		/// Start playing particle system and all children non alloc
		/// </summary>
		/// <param name="particles">Target Particle System</param>
		public static void PlayNonAlloc(this ParticleSystem particles, bool withChildren = true)
		{
			particles.Play(withChildren);
		}

		/// <summary>
		/// Pause playing particle system and all children non alloc
		/// </summary>
		/// <param name="particles">Target Particle System</param>
		public static void PauseNonAlloc(this ParticleSystem particles, bool withChildren = true)
		{
			particles.Pause(withChildren);
		}

		/// <summary>
		/// Stop playing particle system and all children non alloc
		/// </summary>
		/// <param name="particles">Target Particle System</param>
		public static void StopNonAlloc(this ParticleSystem particles, bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			// The default stop only ends emission, so particles already alive finish their
			// lifetime.
			particles.Stop(withChildren, stopBehavior);
		}

		/// <summary>
		/// Clears all particle system and all children non alloc
		/// </summary>
		/// <param name="particles">Target Particle System</param>
		public static void ClearNonAlloc(this ParticleSystem particles, bool withChildren = true)
		{
			particles.Clear(withChildren);
		}

		/// <summary>
		/// Checks if the particle system is alive non alloc
		/// </summary>
		/// <param name="particles">Target Particle System</param>
		public static bool IsAliveNonAlloc(this ParticleSystem particles, bool withChildren = true)
		{
			return particles.IsAlive(withChildren);
		}
		#endregion
	}
}
