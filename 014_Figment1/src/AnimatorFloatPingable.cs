/*
 * Drives one float parameter on a ControlledAnimator toward one of two configured values chosen by
 * a boolean ping. AppearPinged picks destinationValue for true or originValue for false and arms
 * the motion. Update then steps the parameter each frame until it approximately reaches the
 * target, using SmoothDamp when smoothingDuration is positive and a constant-rate MoveTowards
 * otherwise. GetState and SetState pack the moving flag, which end is targeted and whether a
 * damping velocity follows into one byte.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using UnityEngine;
using ZaldeLix.State;

public sealed class AnimatorFloatPingable : PingableStateBehaviour
{
    #region Public Fields
    [Tooltip("The Controlled Animator to control a float parameter on.")]
    public ControlledAnimator controlledAnimator;
    [Tooltip("The name of the float variable on the animator.")]
    public string parameter;
    [Tooltip("The parameter target when this component is pinged: false.")]
    public float originValue;
    [Tooltip("The parameter target when this component is pinged: true.")]
    public float destinationValue = 1.0F;
    [Tooltip("Duration in seconds for the parameter to change from one target to the other.")]
    public float duration = 1.0F;
    [Tooltip("Smothing of the variable change in seconds. Zero means no smoothing.")]
    public float smoothingDuration;
    #endregion
    #region Private Fields
    private int parameterHash;
    private bool isMoving;
    /// <summary>
    /// targetT holds an actual parameter value (originValue or destinationValue), not a 0..1
    /// fraction. velocity is the SmoothDamp state and is zeroed whenever a new target is set or
    /// motion ends.
    /// </summary>
    private float targetT, velocity, valueDistance;
    #endregion

    #region Public Properties / Methods
    /// <summary>
    /// Units per second for the linear mode, so a full origin-to-destination move takes duration
    /// seconds. Example: origin 0, destination 1 and duration 2 give 0.5 per second.
    /// </summary>
    private float Speed { get { return valueDistance / duration; } }

    #endregion
    #region Private Methods / Properties

    private void Awake()
    {
        parameterHash = Animator.StringToHash(parameter);
        // The distance is computed once here, so changing origin or destination later does not
        // change Speed.
        valueDistance = Mathf.Abs(destinationValue - originValue);
        isMoving = false;
        targetT = 0;
        velocity = 0;
    }

    protected override void Start()
    {
        base.Start();
        // Uses the hash computed in Awake. A missing parameter is only logged and does not stop
        // the component.
        if (!controlledAnimator.HasParameter(parameterHash))
        {
            this.Error("{0} does not contain parameter {1}", controlledAnimator.name, parameter);
        }
    }

    private void Update()
    {
        UpdateValue();
    }

    private void UpdateValue()
    {
        if (!isMoving)
        {
            return;
        }

        // Each step starts from the animator's current value, so a change made elsewhere is
        // continued from rather than overwritten with a stored value.
        float v = controlledAnimator.GetFloat(parameterHash);
        if (smoothingDuration > 0)
        {
            // SmoothDamp's fourth argument is a smooth time in seconds; here it receives
            // smoothingDuration.
            v = Mathf.SmoothDamp(v, targetT, ref velocity, smoothingDuration);
        }
        else
        {
            v = Mathf.MoveTowards(v, targetT, Speed * Time.deltaTime);
        }
        controlledAnimator.SetFloat(parameterHash, v);
        // Approximately ends the motion within float tolerance, since SmoothDamp closes in
        // gradually rather than landing exactly.
        isMoving = !Mathf.Approximately(v, targetT);
        if (!isMoving)
        {
            // Clearing velocity keeps the next smoothed move from inheriting the old speed, and
            // lets GetState skip writing it.
            this.velocity = 0;
        }
    }

    public override void Propagate()
    {
        base.Propagate();
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.Bool)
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
        if (parameter.parameterType == PingParameterType.Bool)
        {
            float destination = parameter.boolParameter ? destinationValue : originValue;
            // Pinging the current target again does nothing, so a move in progress keeps its
            // velocity. targetT starts at 0, so a false ping with originValue 0 starts no motion.
            if (destination != targetT)
            {
                this.targetT = destination;
                this.velocity = 0;
                this.isMoving = true;
            }
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        byte packedData = reader.ReadByte();

        isMoving = BooleanPacker.Get(packedData, 0);
        // Bit 1 only says whether the target is the destination; the number itself is rebuilt from
        // the current fields.
        targetT = BooleanPacker.Get(packedData, 1) ? destinationValue : originValue;
        // A velocity float is in the stream only when bit 2 was set, matching GetState.
        if (BooleanPacker.Get(packedData, 2))
        {
            velocity = reader.ReadSingle();
        }
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        byte packedData = 0;
        packedData = BooleanPacker.Set(packedData, 0, isMoving);
        // If originValue equals destinationValue this bit is false, and the target restores as
        // originValue, which is the same number.
        packedData = BooleanPacker.Set(packedData, 1, targetT != originValue);
        bool hasVelocity = velocity != 0;
        packedData = BooleanPacker.Set(packedData, 2, hasVelocity);

        writer.Write(packedData);
        if (hasVelocity)
        {
            writer.Write(velocity);
        }
    }
    #endregion
}
