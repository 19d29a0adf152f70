/*
 * Shakes a ControlledTransform around the local position it had when the shake began. It adds
 * random per-axis offsets whose amplitude follows a curve over normalized shake time. A Float ping
 * starts a shake lasting that many seconds. A Bool ping sets looping, and while no shake is
 * running, setting Loop starts one with the last duration. Update accumulates elapsed time and
 * writes origin plus offset; at the end it writes the origin back and restarts when looping.
 * Nothing is saved.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class ObjectShakePingable : PingableStateBehaviour
{
    public override IIdentifiableStateType StateBehaviourType => IIdentifiableStateType.NoSaveStateAndNoIdentifier;

    public ControlledTransform target;
    public bool shakeX = true, shakeY, shakeZ = true;
    public float power = 1;
    public ExtendedCurve interpolation;
    public bool loop = false;

    private float elapsed, duration;
    /// <summary>
    /// SetDuration offsets both values by float.Epsilon, so a zero duration leaves elapsed equal to
    /// duration and the shake never becomes active.
    /// </summary>
    private bool Active => elapsed < duration;
    private Vector3 offset, orgPos;

    public bool Loop
    {
        get => loop;
        set
        {
            loop = value;
            if (!Active)
                SetDuration(duration);
        }
    }

    private void OnValidate()
    {
        if (target == null)
            target = GetComponent<ControlledTransform>();
    }

    private void Update()
    {
        if (Active)
        {
            elapsed += Time.deltaTime;
            if (elapsed >= duration)
            {
                offset = Vector3Utility.zero;
                if (Loop)
                {
                    // The origin is restored before SetDuration so the next cycle captures the
                    // unshaken position, not a shaken one.
                    target.LocalPosition = orgPos;
                    SetDuration(duration);
                }
            }
            else
            {
                // t runs from just above 0 to below 1, and each enabled axis draws its own random
                // value.
                float t = elapsed / duration;
                offset = new Vector3(shakeX ? GetRand(t) : 0, shakeY ? GetRand(t) : 0, shakeZ ? GetRand(t) : 0);
            }
            target.LocalPosition = orgPos + offset;
        }
    }

    private float GetRand(float t)
    {
        // Example: a curve value of 0.5 at t with power 2 gives an offset in [-1, 1].
        float amplitude = interpolation.Get(t) * power;
        return Random.Range(-amplitude, amplitude);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
            case PingParameterType.Float:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    private void SetDuration(float d)
    {
        orgPos = target.LocalPosition;

        duration = d + float.Epsilon;
        elapsed = float.Epsilon;
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                Loop = parameter.boolParameter;
                break;
            case PingParameterType.Float:
                SetDuration(parameter.floatParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {

    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {

    }
}
