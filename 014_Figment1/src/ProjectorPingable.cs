/*
 * Grows and shrinks a projector's orthographic size in response to pings. Pings only set targetT
 * to 0 or 1. Update moves t toward targetT each frame and sets the size by lerping from startSize
 * to targetSize at t. Awake reads targetSize from the projector before Start may shrink it to 0.
 * The state byte packs targetT, t and the size, and t and the size are written as floats only when
 * they are not exactly 0 or 1.
 */
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.Identifiable;

public sealed class ProjectorPingable : PingableStateBehaviour {

    [Tooltip("The projector to handle.")]
    public Projector projector;

    [Tooltip("If True, the projectors are visible from the start. If False, they are not.")]
    public bool startActive;

    [Header("Duration it takes to lerp in and out. 0 is instant.")]
    public float lerpInDuration;
    public float lerpOutDuration;

    private float startSize;
    private float targetSize;

    private float t;
    private float targetT;

    /// <summary>
    /// A duration of 0 gives an infinite speed under float division, which the header treats as
    /// instant. A duration of 2 gives 0.5 per second.
    /// </summary>
    private float LerpInSpeed { get { return 1.0f / lerpInDuration; } }
    private float LerpOutSpeed { get { return 1.0f / lerpOutDuration; } }

    /// <summary>
    /// Must run before InitialiseProjector, so targetSize holds the designer's size before a
    /// start-inactive projector is set to 0.
    /// </summary>
    private void Awake()
    {
        t = 1;
        targetT = 0;
        targetSize = projector.orthographicSize;
    }

    protected override void Start()
    {
        base.Start();

        InitialiseProjector();
    }

    /// <summary>
    /// Sets t and targetT equal, so Update changes nothing until a ping moves targetT.
    /// </summary>
    private void InitialiseProjector()
    {
        if (startActive)
        {
            t = 1;
            targetT = 1;
            projector.orthographicSize = targetSize;
        }
        else
        {
            t = 0;
            targetT = 0;
            projector.orthographicSize = 0;
        }
    }
    
    void Update()
    {
        UpdateSize();
    }
    
    private void UpdateSize()
    {
        // While t equals targetT, the projector size is left untouched.
        if (t != targetT)
        {
            // Shrinking, where t is above targetT, uses the out speed and growing uses the in
            // speed.
            t = MathUtility.MoveTowards(t, targetT, (t > targetT ? LerpOutSpeed : LerpInSpeed) * Time.deltaTime);
            // Example with lerpInDuration 0.5: t rises by 2 per second, so after 0.1 seconds from
            // 0 it is 0.2, and the size is 20 percent of the way from startSize to targetSize.
            projector.orthographicSize = Mathf.Lerp(startSize, targetSize, t);
        }
    }

    private void SetProjectorsEnabled(bool boolParameter)
    {
        targetT = boolParameter ? 1 : 0;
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
                // A None ping toggles: a targetT of 0 switches on, and 1 switches off.
                if (targetT == 0.0f)
                {
                    SetProjectorsEnabled(true);
                }
                else
                {
                    SetProjectorsEnabled(false);
                }
                break;

            case PingParameterType.Bool:
                SetProjectorsEnabled(parameter.boolParameter);
                break;

            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        byte data = reader.ReadByte();
        // Bit 0 is targetT. Bits 1 and 2 give t when it was exactly 0 or 1; otherwise a float
        // follows. Bits 3 and 4 do the same for the size, whose float comes after t's.
        targetT = BooleanPacker.Get(data, 0) ? 1 : 0;
        if (BooleanPacker.Get(data, 1))
        {
            t = (BooleanPacker.Get(data, 2)) ? 1 : 0;
        }
        else
        {
            t = reader.ReadSingle();
        }
        if (BooleanPacker.Get(data, 3))
        {
            // A flagged size restores as exactly 0 or 1, because GetState only flags those two
            // values.
            projector.orthographicSize = (BooleanPacker.Get(data, 4)) ? 1 : 0;
        }
        else
        {
            projector.orthographicSize = reader.ReadSingle();
        }
    }

    public override void GetState(IWriter writer)
    {
        byte data = 0;
        data = BooleanPacker.Set(data, 0, (targetT != 0 ? true : false));
        // Example: t 0.5, targetT 1 and size 3 set bits 0, 2 and 4, and then 0.5 and 3 follow the
        // byte. With t 1 and size 0, only the byte is written.
        bool isSpecialT = (t == 0.0f || t == 1.0f);
        data = BooleanPacker.Set(data, 1, isSpecialT);
        data = BooleanPacker.Set(data, 2, (t != 0 ? true : false));
        float p = projector.orthographicSize;
        bool isSpecialProjOrthoSize = p == 0.0f || p == 1.0f;
        data = BooleanPacker.Set(data, 3, isSpecialProjOrthoSize);
        data = BooleanPacker.Set(data, 4, p != 0 ? true : false);
        writer.Write(data);
        if (!isSpecialT)
        {
            writer.Write(t);
        }
        if (!isSpecialProjOrthoSize)
        {
            writer.Write(p);
        }
    }
}
