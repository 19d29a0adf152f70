/*
 * Drives a group of child particle systems and, when they are turned off without forcing, blows
 * their remaining particles away from a source point. SetParticlesActive chooses the direction,
 * and on a soft stop it records the random seed of every live particle. Each Update then rewrites
 * those particles' velocities until none of them has lifetime left. The buffers are sized to each
 * system's maxParticles in Awake and reused each frame, so Awake must run before any other method.
 */
using UnityEngine;
using System.Collections.Generic;
using ZaldeLix.Utility;

public sealed class ParticleSystemWind : MonoBehaviour
{
    [Tooltip("Acceleration of particles when wind is blowing, relative to lifecycle, in m/s/s.")]
    public float acceleration;

    [Tooltip("If any vectors are specified, the smoke will blow in the closest of these directions when blown away.")]
    public Vector3[] directionOverrides;

    private ParticleSystem[] cachedParticleSystems;

    private Transform cachedTransform;

    /// <summary>
    /// Unit vector away from the last source, or the chosen override; a zero vector disables
    /// blowing.
    /// </summary>
    private Vector3 direction;

    /// <summary>
    /// Per-system count of valid entries in the matching buffer from the last GetParticles call.
    /// </summary>
    private int[] particleBufferCounts;

    private ParticleSystem.Particle[][] particleBuffers;

    private bool isBlowingAway;

    /// <summary>
    /// Particles are identified by randomSeed because their order in the buffer can change between
    /// frames; particles that are not in these sets are left alone.
    /// </summary>
    private HashSet<uint>[] blowParticles;

    private void Awake()
    {
        cachedParticleSystems = GetComponentsInChildren<ParticleSystem>();
        cachedTransform = GetComponent<Transform>();
        particleBufferCounts = new int[cachedParticleSystems.Length];
        blowParticles = new HashSet<uint>[cachedParticleSystems.Length];
        for (int i = 0; i < blowParticles.Length; i++)
        {
            blowParticles[i] = new HashSet<uint>();
        }
        particleBuffers = new ParticleSystem.Particle[cachedParticleSystems.Length][];
        for (int i = 0; i < cachedParticleSystems.Length; i++)
        {
            particleBuffers[i] = new ParticleSystem.Particle[cachedParticleSystems[i].maxParticles];
        }
        isBlowingAway = false;
        NormalizeDirections();
    }

    private void NormalizeDirections()
    {
        for (int i = 0; i < directionOverrides.Length; i++)
        {
            // Normalized once so the dot products in GetDirection compare only angles.
            directionOverrides[i] = directionOverrides[i].normalized;
        }
    }

    private void Update()
    {
        UpdateParticleForce();
    }

    public void SetParticlesActive(bool active, Vector3 source, bool force = false)
    {
        // The direction is recomputed on every call, including when turning on.
        direction = GetDirection(source);
        if (active)
        {
            if (force)
            {
                SimulateToStart(cachedParticleSystems);
            }
            PlayParticleSystems(cachedParticleSystems);
            return;
        }
        StopParticleSystems(cachedParticleSystems);
        if (force)
        {
            ClearParticleSystems(cachedParticleSystems);
            return;
        }
        // Only a soft stop starts blowing; a forced stop clears the particles instead.
        isBlowingAway = true;
        for (int i = 0; i < cachedParticleSystems.Length; i++)
        {
            blowParticles[i].Clear();
            particleBufferCounts[i] = cachedParticleSystems[i].GetParticles(particleBuffers[i]);
            for (int i2 = 0; i2 < particleBufferCounts[i]; i2++)
            {
                // Records only particles alive at the moment of stopping.
                blowParticles[i].Add(particleBuffers[i][i2].randomSeed);
            }
        }
    }

    private static void SimulateToStart(ParticleSystem[] particleSystems)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].SimulateNonAlloc(particleSystems[i].startLifetime, true, true, true);
        }
    }

    private static void PlayParticleSystems(ParticleSystem[] particleSystems)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].PlayNonAlloc(true);
        }
    }

    private static void StopParticleSystems(ParticleSystem[] particleSystems)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].StopNonAlloc(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    private static void ClearParticleSystems(ParticleSystem[] particleSystems)
    {
        for (int i = 0; i < particleSystems.Length; i++)
        {
            particleSystems[i].ClearNonAlloc(true);
        }
    }

    private Vector3 GetDirection(Vector3 source)
    {
        // Points from the source toward this object; if the two positions are the same, it is
        // zero.
        var offset = (cachedTransform.position - source).normalized;
        if (directionOverrides.Length != 0)
        {
            Vector3 ret = new Vector3();
            // Picks the override with the largest dot product, that is, the one closest in angle;
            // for example, an offset of (1,0,0) with overrides (0,0,1) and (1,0,0) gives dots of 0
            // and 1, so (1,0,0) is chosen.
            float maxDot = Mathf.NegativeInfinity;
            for (int i = 0; i < directionOverrides.Length; ++i)
            {
                float dot = Vector3.Dot(offset, directionOverrides[i]);
                if (dot > maxDot)
                {
                    maxDot = dot;
                    ret = directionOverrides[i];
                }
            }
            return ret;
        }
        return offset;
    }

    private void UpdateParticleForce()
    {
        if (!isBlowingAway || direction == Vector3Utility.zero)
        {
            return;
        }
        bool finishedBlowing = false;
        for (int psID = 0; psID < cachedParticleSystems.Length; psID++)
        {
            particleBufferCounts[psID] = cachedParticleSystems[psID].GetParticles(particleBuffers[psID]); //Update array with new particles
            // Velocity is worked out in world space; for systems not simulating in world space, it
            // is rotated by the inverse of this object's rotation.
            Quaternion spaceRotation = (cachedParticleSystems[psID].simulationSpace == ParticleSystemSimulationSpace.World ? QuaternionUtility.identity : Quaternion.Inverse(cachedTransform.rotation));
            for (int i = 0; i < particleBufferCounts[psID]; i++)
            {
                ParticleSystem.Particle particle = particleBuffers[psID][i];
                if (blowParticles[psID].Contains(particle.randomSeed))
                {
                    // Speed grows with the particle's age; for example, an acceleration of 2 and
                    // an age of 1.5 s give 3 m/s along the direction.
                    particle.velocity = spaceRotation * (acceleration * (particle.startLifetime - particle.remainingLifetime) * direction);
                    // Any tracked particle with lifetime left keeps blowing active for another
                    // frame.
                    if (particle.remainingLifetime > 0)
                    {
                        finishedBlowing = true;
                    }
                    particleBuffers[psID][i] = particle;
                }
            }
            // Writes the changed velocities back to the system.
            cachedParticleSystems[psID].SetParticles(particleBuffers[psID], particleBufferCounts[psID]);
        }
        // Turns off once no recorded particle has remaining lifetime, which ends the per-frame
        // work.
        isBlowingAway = finishedBlowing;
    }
}
