/*
 * Pooled effect that plays the particle system on its first child and returns its GameObject to
 * the pool once that system stops playing. Allocate arms the check in Update, and Free stops
 * emission, clears particles and disarms it.
 */
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// Particle for the falling tooth mechanic
/// </summary>
public sealed class FallingToothDisappearParticle : MonoBehaviour, IPoolable
{
    private Transform cachedTransform;
    public Transform CachedTransform => cachedTransform == null ? cachedTransform = transform : cachedTransform;

    private GameObject cachedGameObject;
    public GameObject CachedGameObject => cachedGameObject == null ? cachedGameObject = gameObject : cachedGameObject;

    private ParticleSystem particleSystem;

    private bool isAllocated;

    private void Awake()
    {
        particleSystem = CachedTransform.GetChild(0).GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        // Play must follow Allocate before the next Update, or isPlaying is still false and the
        // instance is freed at once.
        if(isAllocated && !particleSystem.isPlaying)
        {
            PoolManager.Free(CachedGameObject);
        }
    }

    public void Play()
    {
        ParticleSystemHelper.PlayNonAlloc(particleSystem, true);
    }

    public void Free()
    {
        ParticleSystemHelper.StopNonAlloc(particleSystem, true, ParticleSystemStopBehavior.StopEmitting);
        ParticleSystemHelper.ClearNonAlloc(particleSystem, true);

        isAllocated = false;
    }

    public void Allocate()
    {
        isAllocated = true;
    }
}
