/*
 * Switches a PatternStepTileController to another layout when it receives an integer ping. Ping
 * forwards only Int parameters, and AppearPinged then sets the controller's layout index and
 * rebuilds its grid. Other parameter types are logged as errors, and this behaviour saves no state
 * of its own.
 */
using UnityEngine;

using ZaldeLix.Identifiable;

public sealed class PatternStepTileLayoutPingable : PingableStateBehaviour {
    public PatternStepTileController controller;

    /// <summary>
    /// Reports the Normal state type.
    /// </summary>
    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IIdentifiableStateType.Normal;
        }
    }
    /// <summary>
    /// Only integer pings are passed on to the base handler.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index) {
        if (parameter.parameterType == PingParameterType.Int) {
            base.Ping(sender, parameter, animationDelay, index);
        }
        else
            LogWrongTypeError(parameter);

    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter) {
        if (parameter.parameterType == PingParameterType.Int) {
            SetLayout(parameter.intParameter);
        }
        else
            LogWrongTypeError(parameter);
    }

    /// <summary>
    /// Relies on the controller's clamp and on BuildTiles skipping an index past the end; unlike
    /// the controller's own Int ping, nothing is logged here for an out-of-range value.
    /// </summary>
    private void SetLayout(int intParameter) {
        if (controller != null) {
            controller.CurrentlySelectedLayout = intParameter;
            controller.BuildTiles();
        }
        else
            Debug.LogError("No StepTileController found");
    }

    /// <summary>
    /// Writes nothing, so SetState below must read nothing.
    /// </summary>
    public override void GetState(ZaldeLix.State.IWriter writer) {
    }

    public override void SetState(ZaldeLix.State.IReader reader) {
    }
}
