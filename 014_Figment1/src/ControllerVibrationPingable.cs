using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// Used to play controller vibration on pingable events.
/// </summary>
public sealed class ControllerVibrationPingable : PingableStateBehaviour
{
    /// <summary>
    /// Target vibration curves. 0 represents the lowest vibration intensity, and 1 represents the highest.
    /// </summary>
    [Tooltip("Target vibration curves. 0 represents the lowest vibration intensity, and 1 represents the highest.")]
    public Vibration vibration;

    /// <summary>
    /// Duration of the vibration in seconds.
    /// </summary>
    [Range(0.05f, 10)]
    public float duration = 0.5f;

    /// <summary>
    /// Determines whether the vibration should be transmitted when the event is pinged.
    /// </summary>
    public bool transmit = true;

    /// <summary>
    /// Plays vibration when event pinged (standard Ping call).
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        // Only these parameter types are accepted; any other type is reported and not passed to
        // the base ping.
        switch (parameter.parameterType) {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.PlayDirection:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Executed by the pingable base flag, not by the PingManager.
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType) {
            case PingParameterType.None:
                if (transmit)
                    InputManager.Vibrate(vibration, duration);
                break;
            case PingParameterType.Bool:
                // A Bool ping only switches transmission on or off and never vibrates by itself.
                transmit = parameter.boolParameter;
                break;
            case PingParameterType.PlayDirection:
                if (transmit)
                    InputManager.Vibrate(vibration, duration, parameter.playDirectionParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// Reads transmission state via IReader.
    /// </summary>
    public override void SetState(IReader reader)
    {
        // Must match the BooleanWriter format used in GetState, otherwise the saved flag is read
        // from the wrong bits.
        var booleanReader = new BooleanReader(reader);
        transmit = booleanReader.Read();
    }

    /// <summary>
    /// Writes transmission state via IWriter.
    /// </summary>
    public override void GetState(IWriter writer)
    {
        // The writer is disposed so its buffered bit is flushed to the underlying writer before it
        // is used again.
        using (var booleanWriter = new BooleanWriter(writer)) {
            booleanWriter.Write(transmit);
        }
    }
}
