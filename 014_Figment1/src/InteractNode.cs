/*
 * Marks a spot the player can be sent to when interacting. The destination is the node's position
 * plus an offset. The node counts as active only while it is activated and a floor lies beneath
 * that destination. About once a second it casts a ray down onto the Surface layer to recheck the
 * floor, and bool pings or saved state set the activated flag.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Point for game objects to interact with.
/// </summary>
public sealed class InteractNode : PingableStateBehaviour, IEnableable
{
    [Tooltip("Offset from the transform position of the target the player will move to when interacting by this node (given that \"Walk Before Interact\" has been set in Interactable).")]
    [FormerlySerializedAs("playerMoveDestination")]
    public Vector3 playerMoveOffset = Vector3Utility.zero;

    [Tooltip("If true, this node can be used as a target for the player. If false, the node will not be used as a target.")]
    [FormerlySerializedAs("enabled")]
    public bool activated = true;

    [ReadOnly]
    [SerializeField]
    bool floorBeneath = true;

    float t;
    float checkFloorInterval = 1f;

    Vector3 lastPosition;

    int floorMask;

    [Tooltip("If true, no error will be written to the console when this node is not on the navmesh. If false, this node will be tested.")]
    public bool ignoreNavmeshEditorCheck;

    void Awake()
    {
        gameObject.layer = 0;
        floorMask = LayerMask.GetMask("Surface");

        // A random starting phase in the 0 to 1 range staggers the first floor check, so many
        // nodes do not all check on the same frame.
        t = Random.Range(0f, 1f);
    }

    public Vector3 MoveDestination
    {
        get => Position + playerMoveOffset;
        // The setter stores the destination relative to the current position; for example,
        // position (2,0,0) and destination (3,0,1) give an offset of (1,0,1).
        set => playerMoveOffset = value - Position;
    }

    public bool IsActive
    {
        get => activated && floorBeneath;
        set => activated = value;
    }

    void Update()
    {
        if ((t += Time.deltaTime) > checkFloorInterval)
        {
            t = 0;

            CheckFloor();
        }
    }

    void CheckFloor()
    {
        // The raycast is skipped while the destination has not changed since the last check, so
        // floorBeneath keeps its previous result.
        if (lastPosition != MoveDestination)
        {
            // The ray starts one unit above the destination, so a floor at exactly that height is
            // still hit.
            Ray ray = new Ray(MoveDestination.AddY(1), Vector3Utility.down);
            floorBeneath = Physics.Raycast(ray, float.PositiveInfinity, floorMask);

            lastPosition = MoveDestination;
        }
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
            activated = parameter.boolParameter;
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void SetState(IReader reader)
    {
        activated = reader.ReadBoolean();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(activated);
    }
}
