/*
 * Follows the parent PoisonGasCloud. When AppearEnabled turns on or off, a coroutine slides
 * shadowProjector down to, or up from, its starting point over four seconds. While the cloud's
 * Enabled flag is off and windOrigin is set, the particles are pushed along windDirection each
 * frame. playing starts true, so the first toggle can only be a change to false.
 */
using System.Collections;
using UnityEngine;

public sealed class GasWindShadow : MonoBehaviour {
    public Transform shadowProjector;
    public float windSpeed = 0.5f;
    private Vector3 shadowStartPosition;
    private Vector3 shadowEndPosition;
    private bool playing = true;
    private ParticleSystem cachedParticleSystem;

    private Vector3 windDirection;
    public Transform windOrigin;

    private PoisonGasCloud positionGasCloud;

    /// <summary>
    /// Setting the origin recomputes windDirection as the unit vector from the origin to this
    /// object, scaled by windSpeed and reordered by zxy().
    /// </summary>
    public Transform WindOrigin {
        get {
            return windOrigin;
        }
        set {
            windOrigin = value;
            windDirection = (transform.position - windOrigin.position).normalized;
            windDirection *= windSpeed;
            windDirection = windDirection.zxy();
        }
    }

    // Use this for initialization
    void Start () {
        CacheVariables();
    }

    // Update is called once per frame
    void Update () {
        if (positionGasCloud.AppearEnabled && !playing) {
            playing = true;
            StartCoroutine(ToggleShadow(true));
        } else if (!positionGasCloud.AppearEnabled && playing) {
            playing = false;
            StartCoroutine(ToggleShadow(false));
        }
        if (!positionGasCloud.Enabled) {
            if (windOrigin) {
                AddForceOnParticles(windDirection);
            }
        }
    }

    private IEnumerator ToggleShadow(bool appear) {
        // Appearing moves from the raised end position back to the start; disappearing moves the
        // other way.
        Vector3 endPos = appear?shadowStartPosition:shadowEndPosition;
        Vector3 startPos = !appear? shadowStartPosition : shadowEndPosition;

        for (float i = 0f; i < 4f; i += Time.deltaTime) {
            // Multiplying i by 0.25 maps the four-second loop onto a lerp fraction from 0 to 1.
            shadowProjector.position = Vector3.Lerp(startPos, endPos, (i*0.25f));
            yield return new WaitForEndOfFrame();
        }

        yield return null;
    }

    private void CacheVariables() {
        shadowStartPosition = shadowProjector.position;
        shadowEndPosition = shadowStartPosition + new Vector3(0f, 5f, 0f);

        cachedParticleSystem = transform.GetComponent<ParticleSystem>();

        // Requires a PoisonGasCloud on the parent, which Update reads every frame.
        positionGasCloud = transform.parent.GetComponent<PoisonGasCloud>();
        
        if (windOrigin) {
            windDirection = (transform.position - windOrigin.position).normalized;
            windDirection *= windSpeed;
            windDirection = windDirection.zxy();
        } else {
            // Without an origin the wind defaults to unit X, but it is only applied while
            // windOrigin is set.
            windDirection = new Vector3(1, 0, 0);
        }

    }

    private void AddForceOnParticles(Vector3 direction) {
        ParticleSystem.Particle[] particles = new ParticleSystem.Particle[cachedParticleSystem.particleCount];
        cachedParticleSystem.GetParticles(particles);

        for (int i = 0; i < (particles.Length); i++) {
            // The push grows with each particle's age (startLifetime minus remainingLifetime), so
            // older particles drift faster.
            particles[i].velocity += direction * Time.deltaTime * (particles[i].startLifetime - particles[i].remainingLifetime);
        }

        cachedParticleSystem.SetParticles(particles, cachedParticleSystem.particleCount);
    }
}
