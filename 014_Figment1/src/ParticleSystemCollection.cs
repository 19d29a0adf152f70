using UnityEngine;
using ZaldeLix.Utility;

/// <summary>
/// Class that manages a collection of particle systems
/// </summary>
public sealed class ParticleSystemCollection : MonoBehaviour
{
    public ParticleSystem[] particleSystems;

    /// <summary>
    /// Play all the particle systems
    /// </summary>
    public void Play()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            ParticleSystemHelper.PlayNonAlloc(particleSystems[i], true);
        }
    }

    /// <summary>
    /// True if any of the particle systems are playing, false otherwise
    /// </summary>
    public bool IsPlaying
    {
        get
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // It returns on the first system that is playing; an empty array reports false.
                if (particleSystems[i].isPlaying)
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Stops all the particles
    /// </summary>
    public void Stop()
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            // The true argument goes to SafeStop as given.
            particleSystems[i].SafeStop(true);
        }
    }
}
