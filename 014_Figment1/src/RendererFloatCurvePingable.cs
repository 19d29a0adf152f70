/*
 * Drives one float shader property on one renderer through a MaterialPropertyBlock. It uses the
 * same ping-driven 0-to-1 progress and save format as the material version. A bool ping sets the
 * target; Update moves t toward it and writes the curved value between fromFloat and toFloat.
 * Unlike the material version, a zero or negative duration jumps to the target in one frame, and
 * the out direction can sample its curve mirrored.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class RendererFloatCurvePingable : PingableStateBehaviour
{
	public bool setStartingValuesOnAwake;

	[Header("Interpolate In")]
	public ExtendedCurve curveIn;
	public float durationIn;

	[Header("Interpolate Out")]
	public ExtendedCurve curveOut;
	public float durationOut;
	/// <summary>
	/// When set, heading out samples the out curve at 1 - t rather than t.
	/// </summary>
	public bool invertCurveOut;

	public string variableName = "_Variable";
	public float fromFloat; 
	public float toFloat;

	public Renderer targetRenderer;

	private float t;
    private float targetT;

	private MaterialPropertyBlock _propBlock;

	private bool IsInterpolating => t != targetT;

	private void Awake()
	{
		Initialize();
	}

	private void Initialize()
    {
		if (targetRenderer == null)
        {
			// Falls back to a Renderer on this GameObject when none is assigned.
			targetRenderer = GetComponent<Renderer>();
        }
        
        // If set starting values, set the values on awake.
        if (setStartingValuesOnAwake)
        {
            SetRendererFloat(targetRenderer, Curve, t);
        }

	}

	private void Update()
	{
		if (!IsInterpolating) return;

		t = Mathf.MoveTowards(t, targetT, (Speed * Time.deltaTime));
		SetRendererFloat(targetRenderer, Curve, t);
	}

	/// <summary>
	/// A duration of 0 or less gives infinite speed, so MoveTowards reaches the target in a single
	/// frame.
	/// </summary>
	private float Speed => Duration <= 0f ? float.PositiveInfinity : 1f / Duration;
	private float Duration => targetT != 0 ? durationIn : durationOut;
	private ExtendedCurve Curve => targetT != 0 ? curveIn : curveOut;

	public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
	{
		if (parameter.parameterType == PingParameterType.Bool)
		{
			targetT = parameter.boolParameter ? 1 : 0;
		}
		else
		{
			LogWrongTypeError(parameter);
		}
	}

	/// <summary>
	/// Same layout as the material version: the flag byte, plus the raw t only when it is between
	/// the endpoints.
	/// </summary>
	public override void GetState(IWriter writer)
	{
		byte b = 0;
        b = BooleanPacker.Set(b, 0, targetT != 0);
        bool endpoint = t == 0 || t == 1;
        b = BooleanPacker.Set(b, 1, endpoint);
        b = BooleanPacker.Set(b, 2, t != 0);

        writer.Write(b);

        if(!endpoint)
        {
            writer.Write(t);
        }
    }

	public override void SetState(IReader reader)
	{
		byte b = reader.ReadByte();
        targetT = BooleanPacker.Get(b, 0) ? 1 : 0;

        if (BooleanPacker.Get(b, 1))
        {
            t = BooleanPacker.Get(b, 2) ? 1 : 0;
        }
        else
        {
            t = reader.ReadSingle();
        }
        SetRendererFloat(targetRenderer, Curve, t);

	}

	public void SetRendererFloat(Renderer r, ExtendedCurve curve, float t)
	{
		float calcT = t;
		if (invertCurveOut && targetT == 0)
        {
			// For example, t = 0.25 while heading to 0 samples the curve at 0.75.
			calcT = 1f -t;
		}

		if (_propBlock == null)
        {
			// Created once and reused, to avoid allocating a block on every frame.
			_propBlock = new MaterialPropertyBlock();
        }

		// Reads the renderer's current block first, so other properties already set on it are kept
		// when the block is written back.
		r.GetPropertyBlock(_propBlock);
		_propBlock.SetFloat(variableName, curve.Get(fromFloat, toFloat, calcT));
		r.SetPropertyBlock(_propBlock);
	}
}
