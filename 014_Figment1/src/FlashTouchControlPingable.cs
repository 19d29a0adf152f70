/*
 * Plays or stops the tutorial flash animation on one on-screen touch control, chosen by the
 * serialized ControlType. Ping hands Bool and Float parameters to the base implementation and logs
 * any other type as an error. AppearPinged looks up the control on every call, so a control that
 * is missing is reported each time. SetState and GetState are empty, so the flashing is not saved
 * or restored with state.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public class FlashTouchControlPingable : PingableStateBehaviour
{
    [SerializeField]
    private TouchControlType ControlType;

    public override void SetState(IReader reader) { }

    public override void GetState(IWriter writer) { }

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

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        var touchControl = InputManager.GetTouchControl(ControlType);
        if (touchControl == null)
        {
            ZaldeLix.BedLog.Log(this, "Could not find control of type: " + ControlType.ToString());
            return;
        }

        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                // A true Bool starts the Tutorial animation and a false Bool stops the animator.
                // So a false ping ends the flash instead of passing false to StartAnimating.
                if (parameter.boolParameter) touchControl.Animator.StartAnimating(TouchControlAnimationType.Tutorial, parameter.boolParameter);
                else touchControl.Animator.Stop();
                break;
            case PingParameterType.Float:
                // A Float has no stop branch. Any value, including 0, is passed to StartAnimating.
                touchControl.Animator.StartAnimating(TouchControlAnimationType.Tutorial, parameter.floatParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
}
