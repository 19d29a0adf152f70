/*
 * Keeps a particle system on a target's position and rotation while it plays, and returns the
 * component to PoolManager once the system has run and died out. Activate, Deactivate and Kill
 * drive the system, and Allocate and Free reset the target, the match flags and the hasRun latch.
 */
using UnityEngine;

public sealed class ParticleLoop : MonoBehaviour, IPoolable
{
    public Transform target;

    public bool matchPosition;

    public bool matchRotation;

    private bool hasRun;

    private ParticleSystem cachedParticleSystem;

    private Transform cachedTransform;

    private void Awake()
    {
        cachedTransform = base.GetComponent<Transform>();
        // The first ParticleSystem found on this object or its children is the only system that is
        // driven.
        cachedParticleSystem = cachedTransform.GetComponentInChildren<ParticleSystem>();
    }

    private void Update()
    {
        MatchTarget();
        // Freeing needs both hasRun and an empty system, so a system that is stopped and has not
        // emitted yet is never freed.
        if (!cachedParticleSystem.isPlaying)
        {
            if (hasRun && cachedParticleSystem.particleCount < 1)
            {
                PoolManager.Free(this);
            }
        }
        else if (!hasRun && cachedParticleSystem.particleCount > 0)
        {
            // Set the first frame the system is playing with at least one particle.
            hasRun = true;
        }
    }

    private void MatchTarget()
    {
        if (target == null)
        {
            return;
        }
        if (matchPosition)
        {
            cachedTransform.position = target.position;
        }
        if (matchRotation)
        {
            cachedTransform.rotation = target.rotation;
        }
    }

    public void Activate()
    {
        cachedParticleSystem.PlayNextFrame(this);
    }

    /// <summary>
    /// Only stops emission, so the particles already alive finish their lifetimes before Update
    /// frees the instance.
    /// </summary>
    public void Deactivate()
    {
        ZaldeLix.Utility.ParticleSystemHelper.StopNonAlloc(cachedParticleSystem, true, ParticleSystemStopBehavior.StopEmitting);
    }

    /// <summary>
    /// Also clears live particles, so on the next Update the count is zero and the instance is
    /// freed at once if it has already run.
    /// </summary>
    public void Kill()
    {
        ZaldeLix.Utility.ParticleSystemHelper.StopNonAlloc(cachedParticleSystem, true, ParticleSystemStopBehavior.StopEmitting);
        ZaldeLix.Utility.ParticleSystemHelper.ClearNonAlloc(cachedParticleSystem, true);
    }

    public Transform Transform
    {
        get
        {
            return cachedTransform;
        }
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
    /// Clearing the target and flags stops a pooled instance from following its previous target.
    /// </summary>
    private void DoReset()
    {
        target = null;
        matchPosition = false;
        matchRotation = false;
        hasRun = false;
        ZaldeLix.Utility.ParticleSystemHelper.StopNonAlloc(cachedParticleSystem, true, ParticleSystemStopBehavior.StopEmitting);
        ZaldeLix.Utility.ParticleSystemHelper.ClearNonAlloc(cachedParticleSystem, true);
    }
}
