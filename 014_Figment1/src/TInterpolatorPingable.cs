/*
 * Lets ping messages drive a TInterpolator. Play directions set its target to 0 or 1 or stop it, a
 * float jumps t directly, and save data is delegated to the interpolator's own format.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Identifiable;

[RequireComponent(typeof(TInterpolator))]
public sealed class TInterpolatorPingable : PingableStateBehaviour
{
    public TInterpolator interpolator;

    void Reset()
    {
        // Editor reset fills the reference from the required TInterpolator on the same object.
        interpolator = GetComponent<TInterpolator>();
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            // Only play-direction and float pings are passed to the base handling; other types are
            // logged as wrong.
            case PingParameterType.PlayDirection:
            case PingParameterType.Float:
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
                    case PlayDirection.Reverse:
                        interpolator.SetTarget(0f);
                        break;
                    case PlayDirection.Stop:
                        interpolator.Stop();
                        break;
                    // Any direction other than Reverse and Stop plays forward toward 1.
                    default:
                        interpolator.SetTarget(1f);
                        break;
                }
                break;
            case PingParameterType.Float:
                // Jumps without animating; SetT also ends any run in progress.
                interpolator.SetT(parameter.floatParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        interpolator.SetState(reader);
    }

    public override void GetState(IWriter writer)
    {
        interpolator.GetState(writer);
    }
}
