/*
 * Relays Bool pings to PlayerManager.Fight.attackEnabled. Ping passes only Bool parameters to the
 * base class, and AppearPinged copies the boolean into the flag. Any other parameter type is
 * logged as an error at both stages. GetState and SetState store nothing.
 */
using UnityEngine;
using ZaldeLix.State;
using ZaldeLix.Identifiable;
 
public sealed class PlayerCanAttackPingable : PingableStateBehaviour
{
    public override IIdentifiableStateType StateBehaviourType { get { return StateBehaviourTypes.Discretestate; } }
 
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if(parameter.parameterType == PingParameterType.Bool) base.Ping(sender, parameter, animationDelay, index);
        else LogWrongTypeError(parameter);
    }
 
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        if(parameter.parameterType == PingParameterType.Bool) PlayerManager.Fight.attackEnabled = parameter.boolParameter;
        else LogWrongTypeError(parameter);
    }
 
    public override void GetState(IWriter writer) { }
 
    public override void SetState(IReader reader) { }
}
