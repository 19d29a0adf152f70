/*
 * Switches an IEnableable on or off when pinged and stores that on/off flag as its state. Awake
 * resolves target to the component implementing IEnableable, either target itself or one on its
 * GameObject, defaulting to this object. OnValidate runs the same resolution in the editor. A ping
 * with no parameter toggles the flag, a bool ping sets it, and other types log an error.
 */
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Identifiable;

/// <summary>
/// Enables or disables an object
/// </summary>
public sealed class EnablePingable : PingableStateBehaviour
{
    [Tooltip("Target to enable/disable. See wiki for list of scripts that supports this")]
    public Component target;

    private IEnableable enableable;

    private void Awake()
    {
        // After this, the field holds the resolved IEnableable component, or null if none was
        // found.
        target = target != null ? target : this;
        enableable = ResolveToEnableable(target);
        target = enableable as Component;
        if (enableable == null)
            UnityExtensions.Error(this, "Missing enableable on {0}", target.transform.name);
    }

    private void Reset()
    {
        // In the editor, defaults target to an IEnableable on this GameObject.
        target = GetComponent<IEnableable>() as Component;
    }

    private void OnValidate()
    {
        target = target != null ? target : this;
        enableable = ResolveToEnableable(target);
        target = enableable as Component;
    }

    private static IEnableable ResolveToEnableable(Component component)
    {
        // Unity's overloaded == treats destroyed objects as null. Null input stays null; otherwise
        // GetComponent searches the target's GameObject.
        return component is IEnableable || component == null ? component as IEnableable : component.GetComponent<IEnableable>();
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
            case PingParameterType.None:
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
                // No parameter flips the current state.
                enableable.IsActive = !enableable.IsActive;
                break;
            case PingParameterType.Bool:
                enableable.IsActive = parameter.boolParameter;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// A single bool, read in the same order that GetState writes it.
    /// </summary>
    public override void SetState(IReader reader)
    {
        enableable.IsActive = reader.ReadBoolean();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(enableable.IsActive);
    }
}
