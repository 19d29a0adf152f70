/*
 * Drives one bool parameter on a ControlledAnimator in response to pings. The parameter name is
 * hashed once in Awake and checked against the animator in Start. Ping accepts only None or Bool
 * parameters before handing them to the base implementation, and AppearPinged writes the value to
 * the animator. Nothing is saved or restored.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
/// A pingable that controls an animator bool.
/// </summary>
public sealed class AnimatorBoolPingable : PingableStateBehaviour
{
    [Tooltip("The Controlled Animator to control a bool parameter on.")]
    public ControlledAnimator controlledAnimator;

    [Tooltip("The name of the bool variable on the animator.")]
    public string parameter;
    private int parameterHash;

    private void Awake()
    {
        // Hashing here, before Start runs, lets the Start check and every SetBool use the int hash
        // instead of the string.
        parameterHash = Animator.StringToHash(parameter);
    }

    protected override void Start()
    {
        base.Start();

        // With no animator assigned the check is skipped silently; only an existing animator that
        // lacks the parameter logs an error.
        if (controlledAnimator != null)
        {
            if (!controlledAnimator.HasParameter(parameterHash))
            {
                this.Error("{0} does not contain parameter {1}", controlledAnimator.name, parameter);
            }
        }
    }

    public override IIdentifiableStateType StateBehaviourType
    {
        // NoSaveState matches the empty SetState and GetState at the end of the class.
        get { return IIdentifiableStateType.NoSaveState; }
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay = 0,int index = -1)
    {
        switch (parameter.parameterType)
        {
            // None and Bool are the only types AppearPinged can apply, so any other type logs an
            // error instead of reaching the base.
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
            // None carries no value, so it always sets the bool to true and never toggles it.
            case PingParameterType.None: // Just set the state.
                controlledAnimator.SetBool(parameterHash, true);
                break;
            case PingParameterType.Bool:
                controlledAnimator.SetBool(parameterHash, parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    //Stateless
    public override void SetState(IReader reader)
    {
    }
    public override void GetState(IWriter writer)
    {
    }
}
