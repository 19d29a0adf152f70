/*
 * Animates shader properties on a set of materials between "from" and "to" values. A bool ping
 * sets the target progress to 1 or 0. Update then moves the progress t toward that target and
 * reapplies every interpolation to every material. While heading to 1 the in curve and duration
 * are used; while heading to 0 the out ones are. Awake merges the explicitly listed materials with
 * every material of the listed renderers into the single materials array that all later updates
 * use. State is saved as a flag byte plus the raw progress when it sits between the endpoints.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MaterialCurvePingable : PingableStateBehaviour
{
	public bool setStartingValuesOnAwake;

	[Header("Interpolate In")]
	public ExtendedCurve curveIn;
	public float durationIn;

	[Header("Interpolate Out")]
	public ExtendedCurve curveOut;
	public float durationOut;

	[Header("Targets")]
	public MaterialInterpolation[] interpolations;

	/// <summary>
	/// Serialized entries are kept. After Initialize this array also holds the renderers'
	/// materials.
	/// </summary>
	[HideInInspector]
	public Material[] materials;
	public Renderer[] renderers;

	/// <summary>
	/// Progress between 0 and 1. targetT is only ever set to exactly 0 or 1, and Update runs until
	/// t equals it.
	/// </summary>
	private float t;
    private float targetT;

	private bool IsInterpolating => t != targetT;

	private void Awake()
	{
		Initialize();
	}

	private void Initialize()
    {
		// Combine material stuff into the given list.
		List<Material> allMaterials = new List<Material>(materials.Length + renderers.Length);
        allMaterials.AddRange(materials);

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            if (r != null)
            {
                // Renderer.materials returns per-renderer material instances, so changes here
                // affect only that renderer. Null renderers and empty results are skipped.
                Material[] rMaterials = r.materials;
                if (rMaterials != null && rMaterials.Length > 0)
                {
                    allMaterials.AddRange(rMaterials);
                }
            }
        }
        // Replaces the serialized array with the merged list, so SetMaterials sees both sources.
        materials = allMaterials.ToArray();

        // If set starting values, set the values on awake.
        if (setStartingValuesOnAwake)
        {
            // At Awake both t and targetT are 0, so this writes the "from" end of each property
            // through the out curve.
            SetMaterials();
        }

	}

	private void Update()
	{
		if (!IsInterpolating) return;

		// Advances t toward targetT using Speed and the frame delta, then writes the new values.
		// When t equals targetT, the Update check stops further writes.
		t = MathUtility.MoveTowards(t, targetT, Speed, Time.deltaTime);
		SetMaterials();
	}

	/// <summary>
	/// Fraction of the full 0-to-1 range covered per second. For example, durationIn of 2 gives
	/// 0.5, so a full fade-in takes 2 seconds.
	/// </summary>
	private float Speed => 1f / Duration;

	/// <summary>
	/// Chosen by direction, not by current t. Reversing mid-way switches to the other curve and
	/// duration at once, starting from the current t.
	/// </summary>
	private float Duration => targetT != 0 ? durationIn : durationOut;
	private ExtendedCurve Curve => targetT != 0 ? curveIn : curveOut;

    private void SetMaterials()
    {
        // Every interpolation is applied to every material, so all materials get the same property
        // values.
        for (int materialIndex = 0; materialIndex < materials.Length; materialIndex++)
        {
            for (int interpolationIndex = 0; interpolationIndex < interpolations.Length; interpolationIndex++)
            {
                interpolations[interpolationIndex].SetMaterial(materials[materialIndex], Curve, t);
            }
        }
    }

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if (parameter.parameterType == PingParameterType.Bool)
		{
			// true aims the progress at 1 (in), false at 0 (out). Update does the movement.
			targetT = parameter.boolParameter ? 1 : 0;
		}
		else
		{
			// Non-bool parameters change nothing beyond the error log.
			LogWrongTypeError(parameter);
		}
	}

	public override void GetState(IWriter writer)
	{
		// Flag 0 means the target is 1. Flag 1 means t sits exactly at 0 or 1. Flag 2 means t is
		// non-zero. For example, t = 1 heading in sets all three flags with no float, while t =
		// 0.25 heading out sets only flag 2 and then writes 0.25.
		byte flags = 0;
        flags = BooleanPacker.Set(flags, 0, targetT != 0);
        bool endpoint = t == 0 || t == 1;
        flags = BooleanPacker.Set(flags, 1, endpoint);
        flags = BooleanPacker.Set(flags, 2, t != 0);

        writer.Write(flags);

        if(!endpoint)
        {
            writer.Write(t);
        }
    }

	public override void SetState(IReader reader)
	{
		// Must read in the same order GetState writes: the flag byte, then a float only when the
		// endpoint flag is clear.
		byte flags = reader.ReadByte();
        targetT = BooleanPacker.Get(flags, 0) ? 1 : 0;

        if (BooleanPacker.Get(flags, 1))
        {
            t = BooleanPacker.Get(flags, 2) ? 1 : 0;
        }
        else
        {
            t = reader.ReadSingle();
        }
        // Applies the restored progress immediately, so the look is correct even when t already
        // equals targetT and Update would do nothing.
        SetMaterials();

	}

    /// <summary>
    /// One shader property to drive. Only the from/to pair matching dataType is read; the other
    /// pairs are ignored.
    /// </summary>
    [Serializable]
	public class MaterialInterpolation
    {
        public MaterialDataType dataType;
        public string variable;

        [ColorUsage(true, true)] public Color fromColor;
        [ColorUsage(true, true)] public Color toColor;
        public float fromFloat;
        public float toFloat;
        public int fromInt;
        public int toInt;
        public Matrix4x4 fromMatrix;
        public Matrix4x4 toMatrix;
        public Texture fromTexture;
        public Texture toTexture;
        public Vector4 fromVector;
        public Vector4 toVector;

        /// <summary>
        /// Lazy reference to a variable hash so that calling VariableHash is faster than making a new hash every frame.
        /// </summary>
        [NonSerialized] int variableHash;

        /// <summary>
        /// Color, Float, Int and Vector are blended through the curve directly. Matrices go element
        /// by element, and textures switch at the halfway point.
        /// </summary>
        public void SetMaterial(Material material, ExtendedCurve curve, float t)
        {
            switch (dataType)
            {
                case MaterialDataType.Color:
                    material.SetColor(VariableHash, curve.Get(fromColor, toColor, t));
                    break;
                case MaterialDataType.Float:
                    material.SetFloat(VariableHash, curve.Get(fromFloat, toFloat, t));
                    break;
                case MaterialDataType.Int:
                    material.SetInt(VariableHash, curve.Get(fromInt, toInt, t));
                    break;
                case MaterialDataType.Matrix:
                    material.SetMatrix(VariableHash, Interpolate(fromMatrix, toMatrix, t, curve));
                    break;
                case MaterialDataType.Texture:
                    // Textures cannot blend, so the curve is ignored: raw t below 0.5 gives the
                    // from texture, otherwise the to texture.
                    material.SetTexture(VariableHash, Interpolate(fromTexture, toTexture, t));
                    break;
                case MaterialDataType.Vector:
                    material.SetVector(VariableHash, curve.Get(fromVector, toVector, t));
                    break;

                // Default will get rid of warnings, but isn't handled.
                default:
                    break;
            }
        }

        private static Matrix4x4 Interpolate(Matrix4x4 a, Matrix4x4 b, float t, ExtendedCurve curve)
        {
            Matrix4x4 o = new Matrix4x4();
            // Uses Matrix4x4's flat 0–15 indexer, so each of the 16 elements is curved
            // independently.
            for (int i = 0; i < 16; i++)
            {
                o[i] = curve.Get(a[i], b[i], t);
            }
            return o;
        }

        private static Texture Interpolate(Texture a, Texture b, float t)
        {
            return t < 0.5f ? a : b;
        }

        private int VariableHash
        {
            get
            {
                // Zero is treated as not yet computed. After the first lookup, a change to
                // variable is not picked up.
                if (variableHash == 0)
                {
                    variableHash = Shader.PropertyToID(variable);
                }

                return variableHash;
            }
        }
    }

    /// <summary>
    /// Selects which Material setter and which from/to pair SetMaterial uses.
    /// </summary>
    public enum MaterialDataType
    {
        Color,
        Float,
        Int,
        Matrix, 
        Texture, 
        Vector
    }
	
}
