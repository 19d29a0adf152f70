/*
 * Records the highest live particle count seen, in the editor too, from the assigned system or one
 * found on this object, its children or its parents. maxParticles never decreases on its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public sealed class ParticleCount : MonoBehaviour
{
	public ParticleSystem particleSystem;
	public int maxParticles;

	void Awake()
	{
        if (particleSystem == null)
        {
            particleSystem = GetComponentInChildren<ParticleSystem>();

            if (particleSystem == null)
            {
                particleSystem = GetComponentInParent<ParticleSystem>();
            }
        }
	}

	void Update () {

		if (particleSystem != null)
		{
			maxParticles = Mathf.Max(particleSystem.particleCount, maxParticles);
		}
	}
}
