/*
 * Pooled effect that plays the particle system on its first child through PlayNextFrame and
 * returns its GameObject to the pool once that system stops. Update lets one frame pass after
 * Allocate before it starts checking isPlaying.
 */
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Particle for the falling tooth mechanic
/// </summary>
public sealed class FallingToothImpactParticle : MonoBehaviour, IPoolable
{
    private Transform cachedTransform;
    public Transform CachedTransform => cachedTransform == null ? cachedTransform = transform : cachedTransform;

    private GameObject cachedGameObject;
    public GameObject CachedGameObject => cachedGameObject == null ? cachedGameObject = gameObject : cachedGameObject;

    private ParticleSystem particleSystem;

    private bool isAllocated;
    private bool isReady;

    private void Awake()
    {
        particleSystem = CachedTransform.GetChild(0).GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if(isAllocated)
        {
            // The first Update after Allocate only sets isReady, so isPlaying is first checked one
            // frame later.
            if(isReady)
            {
                if (!particleSystem.isPlaying)
                {
                    PoolManager.Free(CachedGameObject);
                }
            }
            else
            {
                isReady = true;
            }
        }
    }

    public void Play()
    {
        particleSystem.PlayNextFrame(this);
    }

    public void Free()
    {
        ParticleSystemHelper.StopNonAlloc(particleSystem, true, ParticleSystemStopBehavior.StopEmitting);
        ParticleSystemHelper.ClearNonAlloc(particleSystem, true);

        isAllocated = false;
        // Clearing isReady makes the next allocation wait a frame again.
        isReady = false;
    }

    public void Allocate()
    {
        isAllocated = true;
    }
}
