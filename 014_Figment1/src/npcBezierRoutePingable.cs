/*
 * Moves an NPC's NpcAnimationWalk along a BezierLine, using the animator's forward root motion as
 * the distance to cover each frame. A PlayDirection ping starts the route forward or backward and
 * records the agent's current position as the line's overwritten start or end. It then hooks
 * AnimatorMove to the walker's animator-move event; Stop unhooks it. Each move converts root
 * motion into distance-normalized progress t, then rotates and places the agent on the line. At
 * the end the agent either stops or keeps walking straight for an overshoot period. Reaching the
 * end invokes onTargetReached. GetState and SetState save progress and overwritten end points in
 * matching order.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;
using System.Collections.Generic;
using UnityEngine;
using ZaldeLix.State;

public class NpcBezierRoutePingable : PingableStateBehaviour
{
    [Tooltip("The bezier line the NPC agent should follow when this component is used")]
    public BezierLine bezierLine;
    [Tooltip("The NpcAnimationWalk component of the NPC agent that should walk on the bezier line")]
    public NpcAnimationWalk npcWalk;
    [Tooltip("If Y Axis Only, the npc agent will only be rotated such that they remain 'upright', if Free Movement, " +
        "the rotation will follow the bezier curve")]
    public RotationMode rotationMode;
    [Optional(nameof(useNpcWalkOvershootTime), true)]
    [Tooltip("Time in seconds the component will allow the NPC walk component to move the agent after the end of " +
        "the curve has been reached")]
    public float overshootTime;
    [Tooltip("Rotation speed in degrees per second used to rotate the agent towards the starting direction")]
    public float rotationCatchUpSpeed;
    [Tooltip("If Grounded, the agent will attempt to keep to the ground when moving, if Ungrounded, " +
        "the agent will follow the bezier line")]
    public GroundedMode groundedMode;
    [Tooltip("Invokes targets when the desired end of the bezier curve has been reached")] 
    public BehaviourTriggerCollection onTargetReached;
    [Tooltip("If true, uses the 'On Reached Momentum Sustain Duration' of the NPC walker as the overshoottime. If not, " +
        "uses the overshoot time of this component")]
    public bool useNpcWalkOvershootTime = true;
    protected RouteState state;
    /// <summary>
    /// Distance-normalized progress along the line: 0 at the start point, 1 at the end.
    /// </summary>
    protected float t;
    private bool wasTargetReached;
    /// <summary>
    /// Absolute Time.time deadline; it is saved as time remaining rather than as an absolute value.
    /// </summary>
    private float overshootEndTime;
    private Vector3 lastDirection;
    /// <summary>
    /// False until the catch-up rotation first matches the curve direction; afterwards rotation is
    /// set straight from the curve each frame.
    /// </summary>
    private bool rotationReached;
    private EndPointOverwrittenBezierLine endPointOverwrittenBezierLine;

    /// <summary>
    /// Backwards travel heads to 0; forward and overshooting states head to 1.
    /// </summary>
    private float Target => state == RouteState.MovingBackwards ? 0 : 1;

    private float OvershootTime => useNpcWalkOvershootTime ? npcWalk.onReachedMomentumSustainDuration : overshootTime;

    protected virtual void Reset()
    {
        bezierLine = null;
        npcWalk = null;
        rotationMode = RotationMode.YAxisOnly;
        useNpcWalkOvershootTime = true;
        overshootTime = 0.1f;
        rotationCatchUpSpeed = 200;
        groundedMode = GroundedMode.Grounded;
    }

    protected virtual void Awake()
    {
        state = RouteState.None;
        // The wrapper keeps the bezierLine reference that is assigned when Awake runs.
        endPointOverwrittenBezierLine = new EndPointOverwrittenBezierLine(bezierLine);
    }

    protected override void Start()
    {
        base.Start();
        ActivatableManager.RegisterSender(this);
    }

    protected void UnsubscribeAnimatorMove() => npcWalk.AnimatorMove -= AnimatorMove;

    protected void SubscribeAnimatorMove() => npcWalk.AnimatorMove += AnimatorMove;

    public override void Propagate() => onTargetReached.Propagate(this, wasTargetReached);

    protected virtual void AnimatorMove(Animator animator)
    {
        // Nothing happens unless the route is moving or overshooting.
        if(state == RouteState.Stopped || state == RouteState.None) return;

        // Short circuit
        float magnitude = GetForwardMagnitude(animator);
        // This is the forward component of this frame's root motion; zero or backward motion skips
        // the frame, so the agent advances only while the animation walks forward.
        if (magnitude <= 0) return;

        // Distance normalized distance t
        float tChange = magnitude / endPointOverwrittenBezierLine.BakedDistance;
        t = Mathf.MoveTowards(t, Target, tChange);

        switch (state)
        {
            case RouteState.MovingForward:
            case RouteState.MovingBackwards:
                // Rotation is updated before position, using the same t.
                RotateToT(t);
                MoveByT(t);

                // Reached end
                if (t == Target)
                {
                    if (OvershootTime > 0f)
                    {
                        // The facing at the end is kept so the overshoot continues straight ahead
                        // instead of along the curve.
                        overshootEndTime = Time.time + OvershootTime;
                        lastDirection = npcWalk.Rotation * Vector3Utility.forward;
                        state = RouteState.Overshooting;
                    }
                    else
                        Stop();

                    // Targets are told after the state has already switched to overshooting or
                    // stopped.
                    wasTargetReached = true;
                    onTargetReached.Invoke(this, wasTargetReached);
                }
                break;
            case RouteState.Overshooting:
                // Move forward a little bit
                MoveByMagnitude(magnitude);

                // Reached overshoot timer end
                if (Time.time >= overshootEndTime) 
                    Stop();

                break;
        }
    }

    /// <summary>
    /// Projects the animator's position delta onto its root forward axis; sideways motion
    /// contributes nothing.
    /// </summary>
    private float GetForwardMagnitude(Animator animator) => Vector3.Dot(animator.deltaPosition, 
        animator.rootRotation * Vector3Utility.forward);

    private void MoveByT(float t)
    {
        Vector3 position = endPointOverwrittenBezierLine.GetDistanceNormalizedPosition(t);
        MoveToPosition(position);
    }

    /// <summary>
    /// Overshoot movement starts from the walker's current position rather than from the line.
    /// </summary>
    private void MoveByMagnitude(float magnitude) => MoveToPosition(npcWalk.Position + lastDirection * magnitude);

    private void MoveToPosition(Vector3 position)
    {
        switch (groundedMode)
        {
            case GroundedMode.Grounded:
                npcWalk.GroundedMove(position);
                break;
            case GroundedMode.Ungrounded:
                npcWalk.UngroundedMove(position);
                break;
        }
    }

    private void RotateToT(float t)
    {
        Vector3 direction = endPointOverwrittenBezierLine.GetDistanceNormalizedDirection(t);

        // Backwards travel reverses the tangent so the agent faces the way it is moving.
        if (state == RouteState.MovingBackwards)
            direction *= -1;

        // A zero tangent leaves rotation unchanged, which keeps LookRotation from receiving a zero
        // vector.
        if (direction != Vector3Utility.zero)
        {
            Quaternion targetRotation = GetRotationFromDirection(direction);
            Quaternion rotation = targetRotation;
            if (!rotationReached)
            {
                // Turns at most rotationCatchUpSpeed degrees per second; for example, 200 over a
                // 0.02 s frame allows 4 degrees, so a 90 degree gap takes about 23 frames.
                rotation = Quaternion.RotateTowards(npcWalk.Rotation, targetRotation, Time.deltaTime * rotationCatchUpSpeed);
                rotationReached = rotation == targetRotation;
            }

            npcWalk.Rotation = rotation;
        }
    }

    private Quaternion GetRotationFromDirection(Vector3 direction)
    {
        // YAxisOnly flattens the direction so the agent turns only around the vertical axis.
        if (rotationMode == RotationMode.YAxisOnly)
            direction.y = 0;

        return Quaternion.LookRotation(direction);
    }

    /// <summary>
    /// Only PlayDirection and Reset pings are forwarded to the base handling; any other type is
    /// logged.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.PlayDirection:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.PlayDirection:
                switch (parameter.playDirectionParameter)
                {
                    case PlayDirection.Forward:
                        StartForward();
                        break;
                    case PlayDirection.Reverse:
                        StartReverse();
                        break;
                    case PlayDirection.Stop:
                        Stop();
                        break;
                }
                break;
            case PingParameterType.Reset:
                // Reset clears both overwritten end points and ends in None rather than the
                // Stopped state that Stop leaves.
                endPointOverwrittenBezierLine.Reset();
                Stop();
                state = RouteState.None;
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    protected virtual void Stop()
    {
        UnsubscribeAnimatorMove();
        state = RouteState.Stopped;
    }

    protected virtual void StartForward()
    {
        t = 0;
        rotationReached = false;
        wasTargetReached = false;
        // Start is overwritten with the agent's current position, and every later line query
        // receives it.
        endPointOverwrittenBezierLine.Start = npcWalk.Position;
        state = RouteState.MovingForward;
        // Targets receive false before movement begins, then AnimatorMove is hooked to the walker.
        onTargetReached.Invoke(this, wasTargetReached);
        SubscribeAnimatorMove();
    }

    protected virtual void StartReverse()
    {
        // Mirror of StartForward: progress starts at 1, End takes the agent's position, and t
        // decreases toward 0.
        t = 1;
        rotationReached = false;
        wasTargetReached = false;
        endPointOverwrittenBezierLine.End = npcWalk.Position;
        state = RouteState.MovingBackwards;
        onTargetReached.Invoke(this, wasTargetReached);
        SubscribeAnimatorMove();
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        // Read order must match GetState exactly: end points, the optional reached flag, the state
        // byte, state-specific data, then rotationReached.
        endPointOverwrittenBezierLine.SetState(reader);

        // The reached flag is present only when onTargetReached has activatable targets, the same
        // condition the writer checks.
        if (onTargetReached.HasActivatableTargets())
            wasTargetReached = reader.ReadBoolean();

        state = (RouteState)reader.ReadByte();

        switch (state)
        {
            case RouteState.Stopped:
            case RouteState.MovingForward:
            case RouteState.MovingBackwards:
                // The Only thing we need to remember here is how far down the line we are and the direction
                t = reader.ReadSingle();
                break;
            case RouteState.Overshooting:
                // In overshooting, we need to remember the last direction we walked based on the old bezier line, 
                // the time that the overshoot should end (as relative to the current time), as well as how far down the 
                // line we were
                lastDirection = reader.ReadVector3();
                // The saved value is time remaining; for example, 0.3 restored at Time.time 50
                // ends the overshoot at 50.3.
                overshootEndTime = reader.ReadSingle() + Time.time;
                break;
        }

        if(state == RouteState.MovingForward || state == RouteState.MovingBackwards || state == RouteState.Overshooting)
            rotationReached = reader.ReadBoolean();

        // None and Stopped leave AnimatorMove unhooked; the moving and overshooting states hook
        // it.
        if (state == RouteState.Stopped || state == RouteState.None)
            UnsubscribeAnimatorMove();
        else
            SubscribeAnimatorMove();
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        endPointOverwrittenBezierLine.GetState(writer);

        if (onTargetReached.HasActivatableTargets())
            writer.Write(wasTargetReached);

        writer.WriteByte((byte)state);

        switch (state)
        {
            case RouteState.Stopped:
            case RouteState.MovingForward:
            case RouteState.MovingBackwards:
                // The Only thing we need to remember here is how far down the line we are and the direction
                writer.Write(t);
                break;
            case RouteState.Overshooting:
                // In overshooting, we need to remember the last direction we walked based on the old bezier line, 
                // the time that the overshoot should end (as relative to the current time), as well as how far down the 
                // line we were
                writer.Write(lastDirection);
                // Saved relative to now so the deadline carries over regardless of Time.time at
                // load.
                writer.Write(overshootEndTime - Time.time);
                break;
        }

        if (state == RouteState.MovingForward || state == RouteState.MovingBackwards || state == RouteState.Overshooting)
            writer.Write(rotationReached);
    }

    public override IEnumerable<IActivationNode> Receivers => this.onTargetReached.Receivers;

    public enum RotationMode
    {
        YAxisOnly,
        FreeRotation
    }

    /// <summary>
    /// States are written as a byte, so reordering these values changes the meaning of saved data.
    /// </summary>
    protected enum RouteState
    {
        None,
        Stopped,
        MovingForward,
        MovingBackwards,
        Overshooting
    }

    public enum GroundedMode
    {
        Grounded,
        Ungrounded
    }

    /// <summary>
    /// Wraps a BezierLine with optional Start and End positions that are passed to every position
    /// and direction query; a null value is passed on as null.
    /// </summary>
    public class EndPointOverwrittenBezierLine
    {
        public Vector3? Start { get; set; }
        public Vector3? End { get; set; }
        public BezierLine BezierLine { get; private set; }

        /// <summary>
        /// The length comes from the underlying line, whatever the overwritten end points are.
        /// </summary>
        public float BakedDistance => this.BezierLine.BakedDistance;

        public EndPointOverwrittenBezierLine(BezierLine bezierLine)
        {
            this.BezierLine = bezierLine;
            this.Start = null;
            this.End = null;
        }

        public Vector3 GetDistanceNormalizedPosition(float t) => 
            this.BezierLine.GetDistanceNormalizedPosition(t, Start, End);

        public Vector3 GetDistanceNormalizedDirection(float t) => 
            this.BezierLine.GetDistanceNormalizedDirection(t, 0.01f, this.Start, this.End);

        public void GetState(ZaldeLix.State.IWriter writer)
        {
            // Bit 0 flags Start and bit 1 flags End; the present vectors follow in that order.
            byte b = 0;

            b = BooleanPacker.Set(b, 0, Start.HasValue);
            b = BooleanPacker.Set(b, 1, End.HasValue);

            writer.Write(b);

            if (Start.HasValue)
                writer.Write(Start.Value);

            if (End.HasValue)
                writer.Write(End.Value);
        }

        public void SetState(ZaldeLix.State.IReader reader)
        {
            byte flags = reader.ReadByte();

            // Each vector is read only when its flag bit is set; otherwise that end is cleared to
            // null.
            this.Start = BooleanPacker.Get(flags, 0) ? new Vector3?(reader.ReadVector3()) : null;
            this.End = BooleanPacker.Get(flags, 1) ? new Vector3?(reader.ReadVector3()) : null;
        }

        public void Reset()
        {
            this.Start = null;
            this.End = null;
        }
    }
}
