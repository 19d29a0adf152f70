/*
 * Sets an integer parameter on a ControlledAnimator to the value carried by an int ping. The
 * parameter name is hashed in Awake and checked against the animator in Start. Ping rejects other
 * parameter types before passing to the base, and AppearPinged writes the value straight to the
 * animator with no interpolation. This component reads and writes no save state of its own.
 */
using UnityEngine;
using ZaldeLix.Identifiable;
using ZaldeLix.State;

public sealed class AnimatorIntPingable : PingableStateBehaviour
{
    #region Public Fields
    [Tooltip("The Controlled Animator to control a int parameter on.")]
    public ControlledAnimator controlledAnimator;
    [Tooltip("The name of the int variable on the animator.")]
    public string parameter;
    #endregion

    #region Private Fields
    private int parameterHash;
    #endregion

    #region Private Methods / Properties
    private void Awake()
    {
        parameterHash = Animator.StringToHash(parameter);
    }

    protected override void Start()
    {
        base.Start();
        // A missing parameter is only logged; later SetInteger calls still go ahead with the hash.
        if (!controlledAnimator.HasParameter(parameterHash))
        {
            this.Error("{0} does not contain parameter {1}", controlledAnimator.name, parameter);
        }
    }
    #endregion

    #region Public Methods / Properties
    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IdentifiableStateTypes.StateSingle;
        }
    }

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
            controlledAnimator.SetInteger(parameterHash, parameter.intParameter);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    /// <summary>
    /// Empty together with GetState, so this component adds no bytes to the state stream.
    /// </summary>
    public override void SetState(ZaldeLix.State.IReader reader)
    {
        
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        
    }
    #endregion
}
