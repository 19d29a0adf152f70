/*
 * Particle-system control: play, pause, stop, clear, emit a count and simulate a time, plus
 * collision and trigger events that pass GameObjects. It extends only IErrorCheck, not
 * IController.
 */
using System;
using UnityEngine;

namespace ZaldeLix.Identifiable
{
    public enum ControlledParticleSystemStateMode
    {
        [Tooltip("Saves only whether the particle system is playing or not")]
        OnOff,

        [Tooltip("Saves the time of the particle system to emulate the state from load")]
        SimulateTime,

        [Tooltip("Stores particle information. Use Stored Particle Properties to select which")]
        StoreParticles,
    }

    public interface IControlledParticleSystem : IErrorCheck
	{
		PlayState PlayState { get; }
        bool IsAlive { get; }       

        event Action<GameObject, GameObject> OnParticleCollision;
        event Action<GameObject> OnParticleTrigger;

        void Emit(int count);
		void Pause ();
		void Play ();
		/// <summary>
		/// Simulate defaults both restart and fixedTimeStep to true.
		/// </summary>
		void Simulate (float t, bool restart = true, bool fixedTimeStep = true);
		void Stop ();
        void Clear();
	}
}
