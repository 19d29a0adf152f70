/*
 * Maps the playback time of a labelled audio source to blend shape weights. Each target's curve is
 * sampled at the source's cached time, scaled into 0–100 and multiplied by T, so an interpolator
 * can fade the whole effect. A target with a particle system plays it once when its weight rises
 * above 10, and re-arms after the weight falls below 5.
 */
using ZaldeLix.Utility;
using UnityEngine;

[System.Serializable()]
public sealed class AudioMorphTarget
{
    #region Fields

    public string name = "Morph";
    public AnimationCurve morphCurve;
    public int blendIndex;
    public ParticleSystem particleSystem;
    [HideInInspector]
    public bool particleFired = false;

    #endregion Fields
}

public sealed class AudioMorpher : MonoBehaviour, ITInterpolatee
{
    #region Fields

    public ControlledAudioSourceLabel targetControlledAudioSource;

    public AudioMorphTarget[] morphTargets;

    private ControlledSkinnedMeshRenderer skinRenderer;
    private LabeledControlledAudioSource targetAudioSource;
    private float weightFactor = 1;
    public float T
    {
        get
        {
            return weightFactor;
        }
        set
        {
            weightFactor = value;
        }
    }
    public LabeledControlledAudioSource Target
    {
        get { return targetAudioSource; }
    }

    #endregion Fields

    #region Functions

    // Use this for initialization
    void Start()
    {
        targetAudioSource = LabeledControlledAudioSource.GetLabeledControlledAudioSource(targetControlledAudioSource);
        skinRenderer = GetComponent<ControlledSkinnedMeshRenderer>();

        // Missing dependencies are logged once in Start, and Update then does nothing.
        if (targetAudioSource == null)
        {
            this.Error("No audiosource with target label found in scene");
        }
        if (skinRenderer == null)
        {
            this.Error("No ControlledSkinnedMeshRenderer on GameObject");
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (targetAudioSource == null || skinRenderer == null)
            return;

        for (int i = 0; i < morphTargets.Length; i++)
        {
            var morphTarget = morphTargets[i];

            // Pausing forces every weight to 0. Otherwise a curve value of 0.6 with T 0.5 gives
            // 60, clamped, then 30.
            float weight = TimeManager.IsPaused ? 0 :
            Mathf.Clamp(morphTarget.morphCurve.Evaluate((float)targetAudioSource.CachedTime) * 100, 0, 100) * weightFactor;
            skinRenderer.SetBlendShapeWeight(morphTarget.blendIndex,
                weight);
            if (morphTarget.particleSystem != null)
            {
                // The gap between 10 and 5 keeps a weight hovering near one threshold from
                // replaying the particles every frame.
                if (!morphTarget.particleFired && weight > 10)
                {
                    morphTarget.particleFired = true;
                    ParticleSystemHelper.PlayNonAlloc(morphTarget.particleSystem);
                }
                if (weight < 5)
                {
                    morphTarget.particleFired = false;
                }
            }

        }

    }
    #endregion Functions
}
