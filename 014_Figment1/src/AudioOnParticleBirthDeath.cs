/*
 * Plays a sound when a particle system's live particle count rises or falls between frames, at a
 * random pitch. Only the net change counts, so births and deaths that cancel out in one frame play
 * nothing.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class AudioOnParticleBirthDeath : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public AudioSource audioOnBirth;
    public AudioSource audioOnDeath;
    public float rndPitchMin = 1;
    public float rndPitchMax = 1;
    private float _pitch = 1;
    private int _numberOfParticles;

    void Start()
    {
    }

    #region Update

    // Update is called once per frame
    void Update()
    {
        // Random.value is in [0, 1], so with 0.9 and 1.1 a value of 0.5 gives pitch 1.0.
        _pitch = Mathf.Lerp(rndPitchMin, rndPitchMax, Random.value);

        int particleCount = particleSystem.particleCount;

        if (particleCount > _numberOfParticles && audioOnBirth != null)
        {
            audioOnBirth.pitch = _pitch;
            audioOnBirth.Play();
        }
        if (particleCount < _numberOfParticles && audioOnDeath != null)
        {
            audioOnDeath.pitch = _pitch;
            audioOnDeath.Play();
        }

        _numberOfParticles = particleCount;
    }
    #endregion
}
