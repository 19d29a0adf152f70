/*
 * Shows a crack decal through a child projector, using a fresh copy of a randomly chosen material
 * on each allocation from the pool. Once timeToDespawn seconds have passed, its opacity fades
 * toward zero at crackFadeSpeed per second. When the opacity stops changing, the object frees
 * itself back to the pool.
 */
using UnityEngine;

public sealed class FallingToothImpactCrack : MonoBehaviour, IPoolable
{
    public float timeToDespawn;
    public float crackFadeSpeed;
    public Material[] impactCracks;

    private Projector projector;
    private Material projectorMaterial;

    private float spawnTime;

    private bool isAllocated;

    float crackOpacity;

    #region Cached Objects
    private GameObject cachedGameObject;
    public GameObject CachedGameObject
    {
        get
        {
            if (cachedGameObject == null)
            {
                cachedGameObject = gameObject;
            }
            return cachedGameObject;
        }
    }

    #endregion

    private void Awake()
    {
        projector = transform.GetChild(0).GetComponent<Projector>();
    }

    private void Update()
    {
        if (isAllocated && Time.time - spawnTime > timeToDespawn)
        {
            var formerCrackOpacity = crackOpacity;
            crackOpacity = Mathf.MoveTowards(crackOpacity, 0f, crackFadeSpeed * Time.deltaTime);
            // An unchanged value means the fade has reached zero, so the frame after it ends frees
            // the object. A fade speed of 0.5 takes two seconds to go from 1 to 0; a speed of 0
            // never changes the value, so the crack is freed on the first frame past
            // timeToDespawn.
            if (formerCrackOpacity != crackOpacity)
            {
                projectorMaterial.SetFloat("_Opacity", crackOpacity);
            }
            else
            {
                PoolManager.Free(CachedGameObject);
            }

        }
    }

    #region IPoolable
    public void Allocate()
    {
        isAllocated = true;
        spawnTime = Time.time;
        // A new material per allocation keeps each crack's opacity separate from the others.
        projectorMaterial = new Material(impactCracks[Random.Range(0, impactCracks.Length)]);
        projector.material = projectorMaterial;
        crackOpacity = 1f;
        projectorMaterial.SetFloat("_Opacity", crackOpacity);
    }

    public void Free()
    {
        isAllocated = false;
    }
    #endregion
}
