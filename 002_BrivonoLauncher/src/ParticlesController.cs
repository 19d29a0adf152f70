/*
 * Drives a set of particle systems from a game's sprite sheet. Awake turns emission off, and
 * Initialize downloads the sheet, puts its texture and column count on every system, then turns
 * emission on. A null Particles argument returns before anything changes, and a download yielding
 * null keeps emission off.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Assertions;

namespace Brivono.Launcher
{
    /// <summary>
    /// Play game specific particles
    /// </summary>
    class ParticlesController : MonoBehaviour
    {
        [SerializeField]
        List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

        Particles _particles;

        public async Task Initialize(Particles gameParticles)
        {
            if (gameParticles == null)
                return;

            _particles = gameParticles;

            // The result is only checked for null; the texture is then read from
            // SpriteSheet.Value.
            var visual = await _particles.SpriteSheet.Download();
            // It didn't have the thing
            if (visual == null)
            {
                SetActive(false);
                return;
            }

            SetTexture(_particles.SpriteSheet.Value.Texture, _particles.columns);
            SetActive(true);
        }

        void Awake()
        {
            SetActive(false);
        }

        void SetTexture(Texture texture, int columns)
        {
            foreach(var particle in _particleSystems)
            {
                var textureSheetAnimationModule = particle.textureSheetAnimation;
                var particleSystemRenderer = particle.GetComponent<ParticleSystemRenderer>();

                // The start frame is a random value between 0 and columns, and the sheet is split
                // into that many tiles across.
                textureSheetAnimationModule.startFrame = new ParticleSystem.MinMaxCurve(0, columns);
                textureSheetAnimationModule.numTilesX = columns;
                // Renderer.material gives each renderer its own material instance, so the shared
                // material asset is not changed.
                particleSystemRenderer.material.mainTexture = texture;
            }
        }

        /// <summary>
        /// Only emission is toggled; particles already emitted play out.
        /// </summary>
        void SetActive(bool active)
        {
            foreach(var particle in _particleSystems)
            {
                var emissionModule = particle.emission;
                emissionModule.enabled = active;
            }
        }
    }


}
