/*
 * Blends the player's material between two textures from the stages array so the appearance
 * advances stage by stage. ClearState looks up the shader property IDs, takes the renderer's
 * material and shows stage 0. TransitionTo makes the current target the origin and a higher stage
 * the new target, then resets the blend factor t to 0. Update then moves t toward 1 at a speed of
 * one over transitionDuration and writes it to the interpolation variable. GetState and SetState
 * keep the target stage and, while a blend is unfinished, also the origin stage and t.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class PlayerAppearance : ErrorLessStateBehaviour, IStateClearable
{
    [Tooltip("The renderer rendering the players appearance.")]
    [Header("Renderer")]
    public Renderer targetRenderer;
    [Tooltip("Name of the shader variable containing the texture which is fully visible at interpolation 0.")]
    public string originTextureName;
    [Tooltip("Name of the shader variable containing the texture which is fully visible at interpolation 1.")]
    public string targetTextureName;
    [Tooltip("Name of the shader variable controlling the visibility of origin and target texture.")]
    public string interpolationVariableName;
    [Tooltip("Array of textures used for representing the stages of the players appearance.")]
    public Texture2D[] stages;

    [Header("Transition")]
    [Tooltip("The duration in seconds for the players appearance to interpolate from one stage to another.")]
    public float transitionDuration;

    [Tooltip("The interpolation of the player's appearance transition.")]
    public ExtendedCurve transitionInterpolation;

    private Material material;
    private int originTextureHash;
    private int targetTextureHash;
    private int interpolationVariableHash;
    private int originTextureIndex;
    private int targetTextureIndex;
    public OrbPaths orbPickupPaths;
    public PlayerGlow glow;
    private float t;

    /// <summary>
    /// A duration of 2 gives 0.5 per second, so t rises by about 0.0083 per frame at 60 fps. A
    /// duration of 0 gives infinity, and MoveTowards then jumps straight to 1.
    /// </summary>
    private float TransitionSpeed {get { return 1f / transitionDuration; }}

    /// <summary>
    /// The material and property IDs must exist before TransitionTo or SetState use them.
    /// </summary>
    void Awake()
    {
        ClearState();
    }

    public void TransitionTo(int stage)
    {
        if (stages == null || stages.Length < 1)
            return;

        // Out-of-range requests are clamped: asking for stage 10 with 4 stages gives 3.
        stage = Mathf.Clamp(stage, 0, stages.Length - 1);
        // Only forward transitions happen. With target 2, a request for 1 or 2 does nothing.
        if (stage <= targetTextureIndex)
            return;

        originTextureIndex = targetTextureIndex;
        targetTextureIndex = stage;
        SetTexture(originTextureHash, originTextureIndex);
        SetTexture(targetTextureHash, targetTextureIndex);
        t = 0f;
        // Applies the first step at once, so the shader gets the new blend value this frame and
        // not the 1 left from the previous transition.
        UpdateT();
    }

    /// <summary>
    /// Returns false and leaves the material untouched when the material is missing, the index is
    /// out of range or that stage has no texture.
    /// </summary>
    private bool SetTexture(int hash, int index)
    {
        if (material != null && stages != null && index >= 0 && index < stages.Length)
        {
            var texture = stages[index];
            if (texture != null)
            {
                material.SetTexture(hash, texture);
                return true;
            }
        }

        return false;
    }

    void Update()
    {
        // A t of 1 marks a finished blend, so no shader writes happen while idle.
        if (t >= 1f)
            return;

        UpdateT();
    }
    
    private void UpdateT()
    {
        t = Mathf.MoveTowards(t, 1f, TransitionSpeed * Time.deltaTime);
        material.SetFloat(interpolationVariableHash, t);
    }
    
    public override void SetState(IReader reader)
    {
        // The read order must match GetState: target byte, flag, and then the origin byte and t
        // only when the flag is set.
        targetTextureIndex = reader.ReadByte();
        SetTexture(targetTextureHash, targetTextureIndex);

        if (reader.ReadBoolean())
        {
            originTextureIndex = reader.ReadByte();
            SetTexture(originTextureHash, originTextureIndex);
            t = reader.ReadSingle();
        }
        else
        {
            // No unfinished blend was saved, so the target texture is shown fully.
            t = 1f;
        }

        UpdateT();
    }

    public override void GetState(IWriter writer)
    {
        writer.WriteByte((byte)targetTextureIndex);

		// Origin and t are only needed while a blend is still running; stage indices are written
		// as one byte each.
		bool hasState = t < 1f;
		writer.Write(hasState);

        if (hasState)
        {
            writer.WriteByte((byte)originTextureIndex);
            writer.Write(t);
        }
    }

    public void ClearState()
    {
        originTextureIndex = 0;
        targetTextureIndex = 0;
        // Renderer.material gives this renderer its own material instance, so texture and float
        // changes stay local to it.
        material = targetRenderer.material;
        t = 1f;
        originTextureHash = Shader.PropertyToID(originTextureName);
        targetTextureHash = Shader.PropertyToID(targetTextureName);
        interpolationVariableHash = Shader.PropertyToID(interpolationVariableName);
        SetTexture(originTextureHash, originTextureIndex);
        SetTexture(targetTextureHash, targetTextureIndex);
        material.SetFloat(interpolationVariableHash, t);
    }
}
