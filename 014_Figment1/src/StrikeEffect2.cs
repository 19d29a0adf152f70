/*
 * Strike effects listed by id, each tagged with a System.ComponentModel Category of Misc, Particle
 * or Audio so tools can group them by kind; the using line supplies that attribute.
 */
using System.ComponentModel;

/// <summary>
/// Ids run from 1 to 38 with no gaps and no repeats, and no member has the value 0.
/// </summary>
[System.Flags]
public enum StrikeEffect2
{
    [Category("Misc")]
    HitIndicator = 1,
    [Category("Misc")]
    HitSpark = 2,
    [Category("Misc")]
    KnockBack = 3,
    /// <summary>
    /// Ids 4 to 15 form the first Particle block, named by colour or shape.
    /// </summary>
    [Category("Particle")]
    ParticleBrownSplinters = 4,
    [Category("Particle")]
    ParticleDarkBlueSplinters = 5,
    [Category("Particle")]
    ParticleDust = 6,
    [Category("Particle")]
    ParticleFlowerSmoke = 7,
    [Category("Particle")]
    ParticleGreenDrops = 8,
    [Category("Particle")]
    ParticleLilacDrops = 9,
    [Category("Particle")]
    ParticleOliveGreenDrops = 10,
    [Category("Particle")]
    ParticleRedDrops = 11,
    [Category("Particle")]
    ParticleRedSparks = 12,
    [Category("Particle")]
    ParticleYellowSplinters = 13,
    [Category("Particle")]
    ParticlesBlueSplinter = 14,
    [Category("Particle")]
    ParticlesMusicNotes = 15,
    [Category("Misc")]
    ScreenShakeSmall = 16,
    /// <summary>
    /// Ids 17 to 30 form the Audio block, one hit sound per material name.
    /// </summary>
    [Category("Audio")]
    SoundHitCardboard = 17,
    [Category("Audio")]
    SoundHitFlower = 18,
    [Category("Audio")]
    SoundHitMetal = 19,
    [Category("Audio")]
    SoundHitMushroom = 20,
    [Category("Audio")]
    SoundHitOrganic = 21,
    [Category("Audio")]
    SoundHitPlastic = 22,
    [Category("Audio")]
    SoundHitSmallTree = 23,
    [Category("Audio")]
    SoundHitStone = 24,
    [Category("Audio")]
    SoundHitTin = 25,
    [Category("Audio")]
    SoundHitTree = 26,
    [Category("Audio")]
    SoundHitTrumpet = 27,
    [Category("Audio")]
    SoundHitUkulele = 28,
    [Category("Audio")]
    SoundHitWeb = 29,
    [Category("Audio")]
    SoundHitWood = 30,
    /// <summary>
    /// Ids 31 and 32 return to Misc, and 33 to 38 add more Particle effects after them, so a
    /// category does not map to one contiguous id range.
    /// </summary>
    [Category("Misc")]
    Vibration = 31,
    [Category("Misc")]
    CombatKnockBack = 32,
    [Category("Particle")]
    ParticleTurquoiseSplinters = 33,
    [Category("Particle")]
    ParticleBeigeSplinters = 34,
    [Category("Particle")]
    ParticleOrangeSplinters = 35,
    [Category("Particle")]
    ParticleGreySplinters = 36,
    [Category("Particle")]
    ParticleWebSplinters = 37,
    [Category("Particle")]
    ParticleTealSplinters = 38,
}
