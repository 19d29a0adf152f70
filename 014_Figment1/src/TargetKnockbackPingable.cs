/*
 * Pushes a target transform away from the player when a None ping arrives. Knockback places a
 * destination knockbackDistance units along the horizontal line from the player through the
 * target. DestinationCheck replaces it with a point whose ground height matches this component's,
 * and then the motion starts. FixedUpdate advances t from 0 to 1 at TSpeed and places the target
 * along knockbackInterpolation between origin and destination. GetState and SetState write and
 * read nothing.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;
using ZaldeLix.Utility;

public sealed class TargetKnockbackPingable : PingableStateBehaviour {

    public ControlledTransform target;
    public ExtendedCurve knockbackInterpolation;

    public float knockbackSpeed = 8.0f;
    public float knockbackDistance = 4.0f;

    private float t;
    
    private Vector3 origin;
    private Vector3 direction;
    private Vector3 destination;
    private bool performKnockback = false;

    private float TSpeed
    {
        // Converts speed into progress per second. With 8 units per second over 4 units, the
        // result is 2, so the push lasts 0.5 seconds.
        get { return knockbackSpeed / knockbackDistance; }
    }

    private static Vector3 ToVector3(Vector2 vector)
    {
        return new Vector3(vector.x, 0, vector.y);
    }

    void FixedUpdate()
    {
        if (performKnockback)
        {
            // Checked before moving, so the step that reaches 1 still places the target, and one
            // further step at 1 ends the push.
            if (t >= 1.0f)
            {
                performKnockback = false;
            }
            t = Mathf.MoveTowards(t, 1, TSpeed * Time.deltaTime);
            target.Position = knockbackInterpolation.Get(origin, destination, t);
        }
    }

    public void Knockback()
    {
        t = 0;
        origin = target.Position;
        // Flattened to the horizontal plane and normalised. When the target and player share x and
        // z, the direction is zero and the destination is the current position.
        direction = ToVector3(this.target.Position.xz() - PlayerManager.Position.xz()).normalized;
        destination = direction * knockbackDistance;
        destination = target.Position + destination;
        destination = DestinationCheck();
        performKnockback = true;
    }

    //Make the original position as default
    Vector3 DestinationCheck()
    {
        // Tries in order: the raw destination, the closest nav mesh point, then 20 points from the
        // destination toward the target's current position in 5 percent steps from 0 to 95
        // percent. The origin is the last fallback.
        Vector3 candidate = NavMeshUtility.GetClosestPosition(destination, -1);
        if (GetGroundPosition(destination))
        {
            return destination;
        }
        if (GetGroundPosition(candidate))
        {
            return candidate;
        }
        for (int i = 0; i < 20; i++)
        {
            candidate = Vector3.Lerp(destination, target.Position, 0.05f * i);
            if (GetGroundPosition(candidate))
            {
                return candidate;
            }
        }
        return origin;
    }
    
    bool GetGroundPosition(Vector3 position)
    {
        Vector3 groundedPosition;
        // Probes from 1 unit above the point and accepts ground within 0.1 of this component's own
        // height. Ground at y 2.05 passes when this component is at y 2.
        if (NavMeshManager.GetGroundedPosition(position.AddY(1.0f), out groundedPosition))
        {
            if (groundedPosition.y > Position.y - 0.1f && groundedPosition.y < Position.y + 0.1f)
            return true;
        }
        return false;
    }
    
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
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
                Knockback();
                break;

            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
    }

    public override void GetState(IWriter writer)
    {
    }
    
    public override IIdentifiableStateType StateBehaviourType
    {
        get
        {
            return IdentifiableStateTypes.TYPE_CHECKPOINTED;
        }
    }
}
