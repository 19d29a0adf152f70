/*
 * Pingable that writes an integer ping parameter into a variable through VariableManager. Ping
 * rejects non-Int parameters before the base class sees them; AppearPinged checks the type again
 * and the byte range before setting.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class VariablePingable : PingableStateBehaviour
{
    [Tooltip("The variable to set when pinged.")]
    public Variable variable;

    /// <summary>
    /// Reports Int as its state type, matching the only parameter kind it accepts.
    /// </summary>
    public override IIdentifiableStateType StateBehaviourType => NetworkStateBehaviourType.Int;

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Int)
        {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if (parameter.parameterType == PingParameterType.Int)
        {
            // Variables hold bytes, so only 0..255 is accepted; for example 300 logs an error and
            // leaves the variable unchanged.
            if (parameter.intParameter < byte.MinValue || parameter.intParameter > byte.MaxValue)
            {
                this.Error("{0} is not a valid value for variables.", parameter.intParameter);
            }
            else
            {
                VariableManager.Set(variable, (byte) parameter.intParameter);
            }
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void SetState(IReader reader)
    {
        
    }

    public override void GetState(IWriter writer)
    {
        
    }
}
