/*
 * Drives the screen's black bars toward fully deployed or fully hidden. SetActive or a ping only
 * changes targetT; each Update then steps t toward it at one over the current direction's duration
 * and passes the eased t, scaled by cover, to IngameUIManager.BlackBars. The in or out duration
 * and interpolation are picked from targetT, so they switch as soon as the direction changes.
 * GetState and SetState keep t and targetT in one flag byte plus an optional float.
 */
using System;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class BlackBarsPingable : PingableStateBehaviour
{
    [Tooltip("The time in seconds required for the bars to move from covering nothing to " +
             "covering the amount specified in 'cover'.")]
    public float durationIn = 0.2f;

    [Tooltip("The time in seconds required for the bars to move from covering the amount " +
             "specified in 'cover' to covering nothing.")]
    public float durationOut = 1f;

    [Tooltip("The interpolation used for moving the bars onto the screen.")]
    public Interpolation interpolationIn;

    public Interpolation interpolationOut;

    [Range(0f, 1f)]
    [Tooltip("Amount the bars will cover when fully deployed. 0 is nothing, 1 is everything")]
    public float cover = 0.15f;

    private float targetT;
    private float t;

    private void Awake()
    {
        targetT = 0f;
    }

    public void SetActive(bool active) {
        targetT = active ? 1 : 0;
    }

    private void Update()
    {
        UpdateCover();
    }

    private void UpdateCover()
    {
        // Once t has reached its target, all work stops, including the call to the bars.
        if (t == targetT) return;
        t = MathUtility.MoveTowards(t, targetT, Speed, Time.deltaTime);
        // With cover 0.15, a fully eased t of 1 leaves the bars covering 0.15 of the screen.
        IngameUIManager.BlackBars.SetCover(Interpolate.Get(t, Interpolation) * cover, targetT);
    }

    private void SetCover(float t) {
        this.t = t;
        targetT = t;
        IngameUIManager.BlackBars.SetCover(Interpolate.Get(this.t, Interpolation) * cover, targetT);
    }

    private Interpolation Interpolation
    {
        get { return targetT != 0f ? interpolationIn : interpolationOut; }
    }

    private float Duration
    {
        get { return targetT != 0f ? durationIn : durationOut; }
    }

    private float Speed
    {
        get { return 1f / Duration; }
    }

    #region PingableBehaviour Overrides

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
                // A ping with no value always deploys the bars at once and skips the animation.
                SetCover(1f);
                break;
            case PingParameterType.Bool:
                SetActive(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void GetState(IWriter writer)
    {
        // Bit 0 records whether the target is non-zero, bit 1 whether t sits exactly at 0 or 1,
        // and bit 2 whether t is non-zero. t itself is written only when it lies between the ends.
        byte pack = 0;
        pack = BooleanPacker.Set(pack, 0, targetT != 0f);
        bool tAtEnd = t == 0f || t == 1f;
        pack = BooleanPacker.Set(pack, 1, tAtEnd);
        pack = BooleanPacker.Set(pack, 2, t != 0f);
        writer.Write(pack);
        if (!tAtEnd) writer.Write(t);
    }

    public override void SetState(IReader reader)
    {
        byte pack = reader.ReadByte();
        // Reads must follow the order GetState wrote. The target comes back as 0 or 1, which
        // matches every value that SetActive and SetCover store here.
        targetT = BooleanPacker.Get(pack, 0) ? 1 : 0;
        if (BooleanPacker.Get(pack, 1)) {
            t = BooleanPacker.Get(pack, 2) ? 1 : 0;
        } else {
            t = reader.ReadSingle();
        }
    }

    #endregion
}
