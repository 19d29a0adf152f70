/*
 * Plays a particle system together with all particle systems under it as a single burst, and hands
 * the component back to PoolManager once the burst has finished. Play starts every system and
 * clears the anyParticles latch; Update sets the latch when a system first reports a live
 * particle, then frees the instance once no system is still playing. Awake must run before Play,
 * Update or the reset methods, because they all walk the allParticles array it builds. Stop,
 * Allocate and Free all share one reset path, so a reused instance starts with no particles.
 */
using UnityEngine;

public sealed class OneShotParticles : MonoBehaviour, IPoolable
{
    [Tooltip("Particle system to operate."), Header("Particle systems childed to target are included")]
    public ParticleSystem targetParticles;

    [Tooltip("If true the particles will be deallocated when the particlesystem stops.")]
    public bool autoDeallocate = true;

    /// <summary>
    /// The target system followed by every system under it, filled once in Awake.
    /// </summary>
    private ParticleSystem[] allParticles;

    /// <summary>
    /// Set only once a particle has been seen after Play or a reset, so an instance that is idle,
    /// or has just been played but not yet emitted, is not freed while isPlaying is still false.
    /// </summary>
    private bool anyParticles;

    private Transform cachedTransform;

    /// <summary>
    /// True while at least one system in the group is still playing, so the whole group counts as
    /// finished only when the last system stops.
    /// </summary>
    private bool IsPlaying
    {
        get
        {
            for (int i = 0; i < allParticles.Length; i++)
            {
                if (allParticles[i].isPlaying)
                {
                    return true;
                }
            }
            return false;
        }
    }

    private void Awake()
    {
        anyParticles = false;
        cachedTransform = base.GetComponent<Transform>();
        if (targetParticles == null)
        {
            targetParticles = cachedTransform.GetComponent<ParticleSystem>();
        }
        if (targetParticles == null)
        {
            this.Error("Missing particle system on {0}", name);
        }
        if (targetParticles == null)
        {
            this.Error("Missing Particle System on {0}", name);
            return;
        }
        // Looping is turned off because a looping system would keep playing and Update would never
        // free it; play on awake is turned off so only Play starts emission.
        allParticles = targetParticles.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < allParticles.Length; i++)
        {
            if (allParticles[i].loop)
            {
                this.Warning("A Particle system of {0} is set to loop.", name);
                allParticles[i].loop = false;
            }
            if (allParticles[i].playOnAwake)
            {
                this.Warning("A Particle system of {0} is set to play on awake.", name);
                allParticles[i].playOnAwake = false;
            }
        }
    }

    private void Update()
    {
        // Example: after Play, frame 1 reports 0 particles and nothing happens; frame 2 reports 4,
        // so the latch is set; the instance is freed on the first later frame where no system is
        // playing.
        if (!anyParticles)
        {
            for (int i = 0; i < allParticles.Length; i++)
            {
                if (allParticles[i].particleCount > 0)
                {
                    anyParticles = true;
                    break;
                }
            }
        }
        if (anyParticles && !IsPlaying)
        {
            PoolManager.Free(this);
        }
    }

    public Vector3 Position
    {
        get
        {
            // Before Awake has cached the transform, the getter returns Vector3Utility.zero and
            // the setter does nothing.
            if (cachedTransform != null)
            {
                return cachedTransform.position;
            }
            return ZaldeLix.Utility.Vector3Utility.zero;
        }
        set
        {
            if (cachedTransform != null)
            {
                cachedTransform.position = value;
            }
        }
    }

    public Quaternion Rotation
    {
        get
        {
            if (cachedTransform != null)
            {
                return cachedTransform.rotation;
            }
            return ZaldeLix.Utility.QuaternionUtility.identity;
        }
        set
        {
            if (cachedTransform != null)
            {
                cachedTransform.rotation = value;
            }
        }
    }

    public Vector3 Forward
    {
        get
        {
            return cachedTransform.forward;
        }
        set
        {
            cachedTransform.forward = value;
        }
    }

    public void Play()
    {
        for (int i = 0; i < allParticles.Length; i++)
        {
            ZaldeLix.Utility.ParticleSystemHelper.PlayNonAlloc(allParticles[i], true);
        }
        // Reset after starting, so the new burst must show particles again before it can be freed.
        anyParticles = false;
    }

    public void Stop()
    {
        DoReset();
    }

    public void Allocate()
    {
        DoReset();
    }

    public void Free()
    {
        DoReset();
    }

    /// <summary>
    /// Clears the latch, stops emission on each system and removes its live particles, so nothing
    /// from an earlier use is still visible.
    /// </summary>
    private void DoReset()
    {
        anyParticles = false;
        for (int i = 0; i < allParticles.Length; i++)
        {
            ZaldeLix.Utility.ParticleSystemHelper.StopNonAlloc(allParticles[i], true, ParticleSystemStopBehavior.StopEmitting);
            ZaldeLix.Utility.ParticleSystemHelper.ClearNonAlloc(allParticles[i], true);
        }
    }
}
