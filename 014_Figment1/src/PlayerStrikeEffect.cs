/*
 * Turns a StrikeEffect2 value into a concrete reaction when something is struck. Particle effects
 * are allocated through PoolManager and played at the given position and rotation. Sounds play on
 * inspector-assigned ControlledAudioSource fields, and a few values drive the player animator,
 * camera shake or controller vibration instead. PreAllocateStrikeEffect warms the pool for
 * particle effects ahead of use, either for one value or for every value contained in a
 * BitStringEnumMask. A particle effect is only warmed if it also has a case in the pre-allocation
 * switch. Unassigned particle and sound fields are skipped when playing.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class PlayerStrikeEffect : MonoBehaviour
{
    /// <summary>
    /// Every value of StrikeEffect2, read once through Enum.GetValues and cached so the mask
    /// overload of PreAllocateStrikeEffect can test each member without repeating that call; the
    /// values are ordered by their underlying value.
    /// </summary>
    private static readonly StrikeEffect2[] STRIKE_EFFECTS = (StrikeEffect2[])System.Enum.GetValues(typeof(StrikeEffect2));

    [Header("Strike")]
    public HitIndicator[] hitindicatorPrefabs;
    /// <summary>
    /// Particle prefabs, one per particle effect value, passed to PoolManager.PreAllocate and
    /// PoolManager.Allocate; a null field makes PlayStrikeEffect skip that effect.
    /// </summary>
    public OneShotParticles redSparksParticleSystem;
    public OneShotParticles redDropsParticleSystem;
    public OneShotParticles greenDropsParticleSystem;
    public OneShotParticles musicNotesParticleSystem;
    public OneShotParticles blueSplinterParticleSystem;
    public OneShotParticles BrownSplintersParticleSystem;
    public OneShotParticles YellowSplintersParticleSystem;
    public OneShotParticles DarkBlueSplintersParticleSystem;
    public OneShotParticles TurquoiseSplintersParticleSystem;
    public OneShotParticles BeigeSplintersParticleSystem;
    public OneShotParticles OrangeSplintersParticleSystem;
    public OneShotParticles GreySplintersParticleSystem;
    public OneShotParticles WebSplintersParticleSystem;
    public OneShotParticles TealSplintersParticleSystem;
    public OneShotParticles lilacDropsParticleSystem;
    public OneShotParticles OlivGreenDropsParticleSystem;
    public OneShotParticles flowerSmokeParticleSystem;
    public OneShotParticles dustParticleSystem;
    public OneShotParticles hitIndicatorParticleSystem;
    public OneShotParticles hitSpark;

    /// <summary>
    /// Audio sources played in place for the sound effect values; the strike position and rotation
    /// are not used for them, and a null field is skipped.
    /// </summary>
    public ControlledAudioSource stoneAudio;
    public ControlledAudioSource flowerAudio;
    public ControlledAudioSource treeAudio;
    public ControlledAudioSource ukuleleAudio;
    public ControlledAudioSource trumpetAudio;
    public ControlledAudioSource woodAudio;
    public ControlledAudioSource metalAudio;
    public ControlledAudioSource organicAudio;
    public ControlledAudioSource plasticAudio;
    public ControlledAudioSource smallTreeAudio;
    public ControlledAudioSource mushroomAudio;
    public ControlledAudioSource webAudio;
    public ControlledAudioSource tinAudio;
    public ControlledAudioSource cardboardAudio;
    /// <summary>
    /// Vibration asset and duration passed to InputManager.Vibrate for the Vibration value.
    /// </summary>
    public Vibration vibration;
    public float vibrationDuration = 0.3f;
    /// <summary>
    /// Shake settings handed to the camera controller for ScreenShakeSmall.
    /// </summary>
    public CameraShake smallScreenShake;

    /// <summary>
    /// Built in Awake from hitindicatorPrefabs; SpawnHitIndicator depends on it, so it must not run
    /// before Awake.
    /// </summary>
    private Sequence<HitIndicator> hitIndicatorSequence;

    private void Awake()
    {
        hitIndicatorSequence = new Sequence<HitIndicator>(hitindicatorPrefabs);
    }

    /// <summary>
    /// Walks every StrikeEffect2 value and pre-allocates each one the mask contains. Values with no
    /// case in the single-value overload do nothing, so a mask may include sounds or camera effects
    /// without harm.
    /// </summary>
    public void PreAllocateStrikeEffect(BitStringEnumMask strikeEffects, int count = 1)
    {
        foreach(var effect in STRIKE_EFFECTS)
        {
            if(strikeEffects.Contains(effect))
            {
                PreAllocateStrikeEffect(effect, count);
            }
        }
    }

    /// <summary>
    /// Only particle values have a case here, and each reserves pooled instances of its prefab
    /// through PoolManager.PreAllocate. Sounds, KnockBack, ScreenShakeSmall and Vibration allocate
    /// nothing when played, so they fall to the default branch.
    /// </summary>
    public void PreAllocateStrikeEffect(StrikeEffect2 strikeEffect, int count = 1)
    {
        switch (strikeEffect)
        {
            case StrikeEffect2.ParticleRedSparks:
                PoolManager.PreAllocate(redSparksParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleRedDrops:
                PoolManager.PreAllocate(redDropsParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleGreenDrops:
                PoolManager.PreAllocate(greenDropsParticleSystem, 1);
                break;
            case StrikeEffect2.ParticlesMusicNotes:
                PoolManager.PreAllocate(musicNotesParticleSystem, 1);
                break;
            case StrikeEffect2.ParticlesBlueSplinter:
                PoolManager.PreAllocate(blueSplinterParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleBrownSplinters:
                PoolManager.PreAllocate(BrownSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleYellowSplinters:
                PoolManager.PreAllocate(YellowSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleDarkBlueSplinters:
                PoolManager.PreAllocate(DarkBlueSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleTurquoiseSplinters:
                PoolManager.PreAllocate(TurquoiseSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleBeigeSplinters:
                PoolManager.PreAllocate(BeigeSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleOrangeSplinters:
                PoolManager.PreAllocate(OrangeSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleGreySplinters:
                PoolManager.PreAllocate(GreySplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleWebSplinters:
                PoolManager.PreAllocate(WebSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleTealSplinters:
                PoolManager.PreAllocate(TealSplintersParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleLilacDrops:
                PoolManager.PreAllocate(lilacDropsParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleOliveGreenDrops:
                PoolManager.PreAllocate(OlivGreenDropsParticleSystem, 1);
                break;
            // HitIndicator and HitSpark are warmed like the other particle prefabs because
            // PlayStrikeEffect plays them through PlayParticleSystem as well.
            case StrikeEffect2.HitIndicator:
                PoolManager.PreAllocate(hitIndicatorParticleSystem, 1);
                break;
            case StrikeEffect2.HitSpark:
                PoolManager.PreAllocate(hitSpark, 1);
                break;
            case StrikeEffect2.ParticleFlowerSmoke:
                PoolManager.PreAllocate(flowerSmokeParticleSystem, 1);
                break;
            case StrikeEffect2.ParticleDust:
                PoolManager.PreAllocate(dustParticleSystem, 1);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Handles exactly one effect value per call, so a strike that combines particles, sound and
    /// shake needs one call per value. Position and rotation are used only by the particle cases.
    /// </summary>
    public void PlayStrikeEffect(StrikeEffect2 strikeEffect, Vector3 position, Quaternion rotation)
    {
        switch (strikeEffect)
        {
            case StrikeEffect2.ParticleRedSparks:
                PlayParticleSystem(redSparksParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleRedDrops:
                PlayParticleSystem(redDropsParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleGreenDrops:
                PlayParticleSystem(greenDropsParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticlesMusicNotes:
                PlayParticleSystem(musicNotesParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticlesBlueSplinter:
                PlayParticleSystem(blueSplinterParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleBrownSplinters:
                PlayParticleSystem(BrownSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleYellowSplinters:
                PlayParticleSystem(YellowSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleDarkBlueSplinters:
                PlayParticleSystem(DarkBlueSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleTurquoiseSplinters:
                PlayParticleSystem(TurquoiseSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleBeigeSplinters:
                PlayParticleSystem(BeigeSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleOrangeSplinters:
                PlayParticleSystem(OrangeSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleGreySplinters:
                PlayParticleSystem(GreySplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleWebSplinters:
                PlayParticleSystem(WebSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleTealSplinters:
                PlayParticleSystem(TealSplintersParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleLilacDrops:
                PlayParticleSystem(lilacDropsParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleOliveGreenDrops:
                PlayParticleSystem(OlivGreenDropsParticleSystem, position, rotation);
                break;
            // Sound cases play the assigned source where it already is, not at the strike
            // position.
            case StrikeEffect2.SoundHitStone:
                PlaySound(stoneAudio);
                break;
            case StrikeEffect2.SoundHitFlower:
                PlaySound(flowerAudio);
                break;
            case StrikeEffect2.SoundHitTree:
                PlaySound(treeAudio);
                break;
            case StrikeEffect2.SoundHitUkulele:
                PlaySound(ukuleleAudio);
                break;
            case StrikeEffect2.SoundHitTrumpet:
                PlaySound(trumpetAudio);
                break;
            case StrikeEffect2.SoundHitWood:
                PlaySound(woodAudio);
                break;
            case StrikeEffect2.SoundHitMetal:
                PlaySound(metalAudio);
                break;
            case StrikeEffect2.SoundHitOrganic:
                PlaySound(organicAudio);
                break;
            case StrikeEffect2.SoundHitPlastic:
                PlaySound(plasticAudio);
                break;
            // KnockBack only fires the Repelled trigger on the player's animator parameters; it
            // does not move the player here.
            case StrikeEffect2.KnockBack:
                PlayerManager.Parameters.SetTrigger(PlayerAnimatorParameter.Repelled);
                break;
            case StrikeEffect2.ScreenShakeSmall:
                // ScreenShakeSmall hands the shake settings and this component to the camera
                // controller; the strike position is not used.
                CameraManager.CameraController.SetCameraShake(smallScreenShake, this);
                break;
            case StrikeEffect2.HitIndicator:
                PlayParticleSystem(hitIndicatorParticleSystem, position, rotation);
                break;
            case StrikeEffect2.HitSpark:
                PlayParticleSystem(hitSpark, position, rotation);
                break;
            // Controller vibration uses the inspector duration, regardless of the position or
            // rotation passed in.
            case StrikeEffect2.Vibration:
                InputManager.Vibrate(vibration, vibrationDuration);
                break;
            case StrikeEffect2.ParticleFlowerSmoke:
                PlayParticleSystem(flowerSmokeParticleSystem, position, rotation);
                break;
            case StrikeEffect2.ParticleDust:
                PlayParticleSystem(dustParticleSystem, position, rotation);
                break;
            case StrikeEffect2.SoundHitSmallTree:
                PlaySound(smallTreeAudio);
                break;
            case StrikeEffect2.SoundHitMushroom:
                PlaySound(mushroomAudio);
                break;
            case StrikeEffect2.SoundHitWeb:
                PlaySound(webAudio);
                break;
            case StrikeEffect2.SoundHitTin:
                PlaySound(tinAudio);
                break;
            case StrikeEffect2.SoundHitCardboard:
                PlaySound(cardboardAudio);
                break;
            case StrikeEffect2.CombatKnockBack:
                break;
            // Values without a case here produce nothing.
            default:
                break;
        }
    }

    /// <summary>
    /// Allocates an instance of the prefab from the pool, places it and plays it. A null prefab
    /// returns before the pool is touched, so an unassigned inspector field silently disables that
    /// effect rather than failing.
    /// </summary>
    private void PlayParticleSystem(OneShotParticles particlePrefab, Vector3 position, Quaternion rotation)
    {
        if (particlePrefab == null)
            return;
        var particleSystem = PoolManager.Allocate(particlePrefab);
        // Position and rotation are set before Play so the one-shot starts at the strike point
        // rather than wherever the instance currently sits.
        particleSystem.Position = position;
        particleSystem.Rotation = rotation;
        particleSystem.Play();
    }

    /// <summary>
    /// Plays the source only if one is assigned.
    /// </summary>
    private void PlaySound(ControlledAudioSource soundToPlay)
    {
        if (soundToPlay != null)
            soundToPlay.Play();
    }

    /// <summary>
    /// Takes the next prefab from the sequence in order, allocates it from the pool at the given
    /// position and plays it; rotation is left as the instance already has it.
    /// </summary>
    private void SpawnHitIndicator(Vector3 position)
    {
        var indicator = PoolManager.Allocate(hitIndicatorSequence.Get(SequenceMode.Sequential));
        indicator.Position = position;
        indicator.Play();
    }
}
