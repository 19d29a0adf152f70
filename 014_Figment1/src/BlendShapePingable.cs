/*
 * Animates one blend shape weight of a ControlledSkinnedMeshRenderer between fromValue and
 * toValue. A PlayDirection ping sets targetT to 1 or 0, and each Update moves t toward it with
 * Mathf.MoveTowards, then maps t to a weight through the curve for the current direction. Duration
 * and curve are chosen from targetT, so the out values apply whenever the target is 0. GetState
 * and SetState store both t and targetT, and SetState reapplies the weight right away.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

public sealed class BlendShapePingable : PingableStateBehaviour
{
    [HideInInspector]
    [Tooltip("The blend shape to control (requires Controlled Skinned Mesh Renderer to be set).")]
    public int blendShape = -1;

    [Tooltip("The Controlled Skinned Mesh Renderer which contains the blend shape to control.")]
    public ControlledSkinnedMeshRenderer controlledSkinnedMeshRenderer;
    
    [Tooltip("The starting value of the blend shape. This will be the target when this component is pinged with reverse play direction.")]
    public float fromValue;
    
    [Tooltip("The target value of the blend shape. This will be the target when this component is pinged with forward play direction.")]
    public float toValue = 100f;

    [FormerlySerializedAs("duration")]
    [Tooltip("The duration in seconds for the blend shape to animate from \"From Value\" to \"To Value\".")]
    public float durationIn = 0f;
    
    [Tooltip("The duration in seconds for the blend shape to animate from \"To Value\" to \"From Value\".")]
    public float durationOut = 0f;

    [FormerlySerializedAs("curve")]
    [Tooltip("The curve used when animating from \"From Value\" to \"To Value\".")]
    public ExtendedCurve interpolationIn = new ExtendedCurve(0);

    [Tooltip("The curve used when animating from \"To Value\" to \"From Value\".")]
    public ExtendedCurve interpolationOut = new ExtendedCurve(0);

    private float t;
    private float targetT;

    private ExtendedCurve Curve
    {
        get { return targetT == 0f ? interpolationOut : interpolationIn; }
    }

    private float Duration
    {
        get { return targetT == 0f ? durationOut : durationIn; }
    }

    private float Speed
    {
        // A duration of 0, the default, gives an infinite speed, so MoveTowards reaches the target
        // on the next frame with a non-zero delta time.
        get { return 1f / Duration; }
    }

    private bool IsBlending
    {
        get { return t != targetT; }
    }

    #region MonoBehaviour Methods

    private void Awake()
    {
        targetT = 0f;
        t = targetT;
    }

    private void Update()
    {
        UpdateBlend();
    }

    #endregion

    private void UpdateBlend()
    {
        if (IsBlending) SetT(Mathf.MoveTowards(t, targetT, Speed * Time.deltaTime));
    }

    private void SetT(float t)
    {
        // Clamping keeps t inside 0 to 1 whatever value arrives here, whether from a blend step or
        // a restore.
        t = Mathf.Clamp01(t);
        this.t = t;
        // The weight is written on every step, so the renderer always shows the latest t.
        controlledSkinnedMeshRenderer.SetBlendShapeWeight(blendShape, Curve.Get(fromValue, toValue, t));
    }

    #region PingableBehaviour Overrides

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.PlayDirection:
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
            case PingParameterType.PlayDirection:
                switch (parameter.playDirectionParameter)
                {
                    case PlayDirection.Forward:
                        targetT = 1f;
                        break;
                    case PlayDirection.Reverse:
                        targetT = 0f;
                        break;
                    default:
                        // Any other direction pins the target to the current t, which stops the
                        // blend where it is.
                        targetT = t;
                        break;
                }
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    #endregion

    #region BitwiseSerializable Overrides

    public override void SetState(IReader reader)
    {
        byte pack = reader.ReadByte();
        // Values of exactly 0 or 1 come from the flag bits alone; any other value is read as a
        // float, targetT before t, in the same order GetState writes them.
        if (BooleanPacker.Get(pack, 0)) {
            targetT = BooleanPacker.Get(pack, 1) ? 1 : 0;
        } else {
            targetT = reader.ReadSingle();
        }
        if (BooleanPacker.Get(pack, 2)) {
            t = BooleanPacker.Get(pack, 3) ? 1 : 0;
        } else {
            t = reader.ReadSingle();
        }
        // Applies the restored t to the renderer at once. UpdateBlend would not do so when t
        // already equals targetT.
        SetT(t);
    }

    public override void GetState(IWriter writer)
    {
        byte pack = 0;
        // For example, targetT 1 and t 0.4 set bits 0, 1 and 3, which gives 11, followed by a
        // single float 0.4.
        bool targetTAtEnd = targetT == 0f || targetT == 1f;
        pack = BooleanPacker.Set(pack, 0, targetTAtEnd);
        pack = BooleanPacker.Set(pack, 1, targetT != 0f);
        bool tAtEnd = t == 0f || t == 1f;
        pack = BooleanPacker.Set(pack, 2, tAtEnd);
        pack = BooleanPacker.Set(pack, 3, t != 0f);
        writer.Write(pack);
        if (!targetTAtEnd) writer.Write(targetT);
        if (!tAtEnd) writer.Write(t);
    }

    #endregion

}
