/*
 * Drives a global shader float as an accumulating clock whose rate blends between minSpeed and
 * maxSpeed. A blend factor t moves toward targetT, which Bool pings set to 0 or 1, over durationIn
 * or durationOut. Each frame currentTime grows by the curve-interpolated speed times deltaTime and
 * is written to the shader only when it changed. Awake caches the property ID and sets t from
 * startState. Saved state packs flags into one byte and writes floats only when they are needed.
 */
using UnityEngine;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class TimerGlobalShaderVariablePingable : PingableStateBehaviour
{
    public enum MinMax
    {
        Min = 0,
        Max = 1,
    }
    
    [Tooltip("The float shader variable to control")]
    public string shaderVariable;
    [Tooltip("The speed in units per second the shadervariable will increment with when component has inteprolated out")]
    public float minSpeed;
    [Tooltip("The speed in units per second the shadervariable will increment with when component has inteprolated in")]
    public float maxSpeed;
    [Tooltip("The interpolation used when moving from min to max")]
    public ExtendedCurve interpolationIn;
    [Tooltip("The duration in seconds used when moving from min to max")]
    public float durationIn;
    [Tooltip("The interpolation used when moving from max to min")]
    public ExtendedCurve interpolationOut;
    [Tooltip("The duration in seconds used when moving from max to min")]
    public float durationOut;
    [Tooltip("The speed to use from the beginning")]
    public MinMax startState;

    float t;
    float targetT;
    float currentTime;
    
    int shaderVariableHash;
    
    /// <summary>
    /// When t has reached targetT the direction counts as Forward, so the In duration and curve
    /// apply.
    /// </summary>
    private MovementDirection TDirection =>
        targetT < t ? MovementDirection.Back : MovementDirection.Forward;
    
    private float TDuration => TDirection == MovementDirection.Back ? durationOut : durationIn;

    /// <summary>
    /// Gives the fraction of the 0 to 1 range to cover per second: a durationIn of 2 gives 0.5.
    /// </summary>
    private float TSpeed => 1f / TDuration;

    private ExtendedCurve Interpolation => TDirection == MovementDirection.Back ? interpolationOut : interpolationIn;
    
    
    private void Awake()
    {
        InitializeT();
        currentTime = 0f;
        shaderVariableHash = Shader.PropertyToID(shaderVariable);
    }

    private void Update()
    {
        UpdateT();
        bool dirty = UpdateCurrentTime();
        if(dirty)
            WriteCurrentTime();
    }

    private void UpdateT()
    {
        // Once t has reached its target, the move is skipped.
        if (t == targetT) return;
        t = MathUtility.MoveTowards(t, targetT, TSpeed, Time.deltaTime);
    }

    private bool UpdateCurrentTime()
    {
        float lastTime = currentTime;
        // Example: with minSpeed 1, maxSpeed 3, t at 0.5 and a linear curve, the speed is 2 units
        // per second, adding about 0.033 at 60 frames per second.
        currentTime += Interpolation.Get(minSpeed, maxSpeed, t) * Time.deltaTime;
        // A zero speed or a zero deltaTime leaves the clock unchanged, so the shader write is
        // skipped for that frame.
        return lastTime != currentTime;
    }

    private void WriteCurrentTime()
    {
        Shader.SetGlobalFloat(shaderVariableHash, currentTime);
    }

    private void InitializeT()
    {
        t = startState == MinMax.Min ? 0f : 1f;
        targetT = t;
    }
    
    #region PingableStateBehaviour
    
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else LogWrongTypeError(parameter);
    }
    
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Bool)
        {
            targetT = parameter.boolParameter ? 1 : 0;
        }
        else LogWrongTypeError(parameter);
    }

    public override void GetState(IWriter writer)
    {
        byte packer = 0;
        
        // t bit 0 & 1
        bool targetTAtEnd = targetT <= 0f || targetT >= 1f;
        // Bit 0 marks that targetT sits at or beyond an end, and bit 1 records which end. A
        // targetT of 1 sets both bits, a targetT of 0 sets only bit 0, and in both cases no float
        // is written.
        packer = BooleanPacker.Set(packer, 0, targetTAtEnd);
        packer = BooleanPacker.Set(packer, 1, targetT > 0f);
        
        // t bit 2
        bool tAtTarget = t == targetT;
        packer = BooleanPacker.Set(packer, 2, tAtTarget);
        
        writer.Write(packer);
        // Up to two floats follow the byte in this order, targetT then t, and SetState reads them
        // back in the same order.
        if(!targetTAtEnd)
            writer.Write(targetT);
        if(!tAtTarget)
            writer.Write(t);
    }

    public override void SetState(IReader reader)
    {
        byte packer = reader.ReadByte();
        
        if (BooleanPacker.Get(packer, 0))
            targetT = BooleanPacker.Get(packer, 1) ? 1 : 0;
        else
            targetT = reader.ReadSingle();
        
        if(BooleanPacker.Get(packer, 2))
            t = targetT;
        else
            t = reader.ReadSingle();
        // currentTime is not saved, so after loading the clock restarts from zero and climbs again
        // from there.
        currentTime = 0f;
    }

    #endregion
}
