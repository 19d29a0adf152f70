/*
 * Animates one global shader property, either a float or a colour, along a WrappedCurve between an
 * origin value and a destination value. A None ping restarts the curve and a Bool ping plays or
 * pauses it, and each writes the value at once. Saved state is a flag plus the curve state. The
 * flag records whether the global currently equals this component's target, and only then is the
 * value written again on load.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class GlobalShaderVariablePingable : PingableStateBehaviour
{
    public enum ShaderVariableType
    {
        Float,
        Color
    }
    
    [Tooltip("The curve and wrapmode to use for animating the variable.")]
    public WrappedCurve curve;
    [Tooltip("The name of the variable (Shader Property)")]
    public string variableName;
    [Tooltip("The type of the variable to set.")]
    public ShaderVariableType variableType;    
    [HideInInspector, Tooltip("The color to set at curve 0.")]
    public Color originColor = Color.black;
    [HideInInspector, Tooltip("The color to set at curve 1.")]
    public Color destinationColor = Color.white;
    [HideInInspector, Tooltip("The float to set at curve 0.")]
    public float originFloat = 0;
    [Tooltip("The float to set at curve 1."), HideInInspector]
    public float destinationFloat = 1;

    /// <summary>
    /// The shader property ID is resolved from variableName in Awake. Every read and write of the
    /// global uses it.
    /// </summary>
    private int variableHash;
    /// <summary>
    /// Mathf.Lerp clamps curve.T to [0,1], while the colour below uses LerpUnclamped. For example,
    /// with T=1.5, origin 0 and destination 1, the float gives 1, but the colour goes 1.5 times the
    /// distance from origin to destination.
    /// </summary>
    private float TargetFloatValue { get { return Mathf.Lerp(originFloat, destinationFloat, curve.T); } }
    private Color TargetColorValue { get { return Color.LerpUnclamped(originColor, destinationColor, curve.T); } }
    private float CurrentFloatValue { get { return Shader.GetGlobalFloat(variableHash); } }
    private Color CurrentColorValue { get { return Shader.GetGlobalColor(variableHash); } }

    private void Awake()
    {
        variableHash = Shader.PropertyToID(variableName);
    }

    private bool IsThisValueSet()
    {
        switch (variableType)
        {
            case ShaderVariableType.Float:
                // This is an exact comparison. The value counts as set only if no other writer has
                // changed the global since this component last wrote it.
                return CurrentFloatValue == TargetFloatValue;
            case ShaderVariableType.Color:
                return CurrentColorValue == TargetColorValue;
            default:
                return false;
        }
    }

    private void Update()
    {
        // The global is written only on frames where curve.Update reports true.
        if (curve.Update(Time.deltaTime))
        {
            SetVariable();
        }
    }

    private void SetVariable()
    {
        switch (variableType)
        {
            case ShaderVariableType.Float:
                Shader.SetGlobalFloat(variableHash, TargetFloatValue);
                break;
            case ShaderVariableType.Color:
                Shader.SetGlobalColor(variableHash, TargetColorValue);
                break;
        }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {            
            case PingParameterType.None:
                curve.Start();
                SetVariable();
                break;
            case PingParameterType.Bool:
                curve.IsPlaying = parameter.boolParameter;
                SetVariable();
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        // The read order must match GetState: first the bool, then the curve state.
        var shouldSet = reader.ReadBoolean();
        curve.SetState(reader);
        
        if (shouldSet)
        {
            // This runs after the curve state is restored, so the value written comes from the
            // restored T.
            SetVariable();
        }
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(IsThisValueSet());
        curve.GetState(writer);
    }
}
