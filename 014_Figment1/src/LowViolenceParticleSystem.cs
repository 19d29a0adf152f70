/*
 * With low violence on in the saved configuration, Start replaces the particles'
 * color-over-lifetime gradient.
 */
using UnityEngine;

public class LowViolenceParticleSystem : MonoBehaviour
{
	public ParticleSystem particleSystem;
	public Gradient lowViolenceGradient;

	private void Reset()
	{
		particleSystem = GetComponent<ParticleSystem>();
	}

	private void Start()
	{
		if (SaveManager.Configuration.LowViolence)
		{
			var colorOverLifetime = particleSystem.colorOverLifetime;
			var minMax = colorOverLifetime.color;
			
			minMax.gradient = lowViolenceGradient;
			// The gradient struct is a copy and must be assigned back.
			colorOverLifetime.color = minMax;
		}
	}

}
