/*
 * Publishes an objective to ObjectiveManager when pinged, passing its localized text, progress, a
 * display flag and ObjectiveData options. Ping forwards None and Bool parameters to the base
 * handler and logs every other type. AppearPinged then decides the display flag: None uses the
 * display field, while Bool uses the parameter's value. The component saves and restores no state.
 */
using UnityEngine;
using UnityEngine.Serialization;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using Figment;

/// <summary>
///     A <see cref="PingableStateBehaviour" /> that sets an objective when pinged.
/// </summary>
public sealed class ObjectivePingable : PingableStateBehaviour
{
    [Tooltip("The localization id pointing to the objective description.")]
    [LocalizationMigration("objective")]
    public Localization LOCALIZATION_objective;

    [HideInInspector]
    public LocalizationID objective;

    /// <summary>
    /// Passed to ObjectiveManager as the objective's progress value.
    /// </summary>
    [Tooltip("The progress or priority of this objective. Only objectives with highter or equal progress may replace the current objective.")]
    public short progress;

    [Tooltip("If true, objective wont show in corner of screen when pinged.")]
    [FormerlySerializedAs("notify")]
    public bool display = true;

    public ObjectiveData options;

    public override IIdentifiableStateType StateBehaviourType { get { return IIdentifiableStateType.Normal; } }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                base.Ping(sender, parameter, animationDelay, index);
                break;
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
                SetObjective();
                break;
            case PingParameterType.Bool:
                SetObjective(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    ///     Sets the current objective.
    /// </summary>
    /// <param name="display"> Will <paramref name="display" /> the objective box on the screen when a new objective is
    ///     added? </param>
    private void SetObjective(bool display)
    {
        // The Localization field is cast to string, and that string is what ObjectiveManager
        // receives.
        ObjectiveManager.SetObjective((string)this.LOCALIZATION_objective, progress, display, options);
    }
    private void SetObjective()
    {
        SetObjective(display);
    }

    /// <summary>
    /// No state is read or written; SetState and GetState are left empty.
    /// </summary>
    public override void SetState(IReader reader)
    {
    }

    public override void GetState(IWriter writer)
    {
    }
}
