/*
 * Saves the game when the player enters this object's trigger collider, or when it receives a Bool
 * ping, whose value becomes the save's force flag. In CheckpointPosition mode, Save hands this
 * checkpoint to SaveManager, which can then read SpawnPosition and SpawnRotation; in
 * PlayerPosition mode it calls SaveManager.Save without it. The component keeps no persistent
 * state of its own.
 */
using UnityEngine;
using ZaldeLix;
using ZaldeLix.State;
using ZaldeLix.Identifiable;
using ZaldeLix.Utility;

public sealed class CheckPoint : PingableStateBehaviour
{
    public enum SpawnDestination
    {
        CheckpointPosition,
        PlayerPosition
    }

    [Tooltip("The position the player should spawn at, when respawning at this checkpoint.")]
    public SpawnDestination spawnDestination;
    [Tooltip("The offset from the checkpoint position the player should spawn at when using 'Player Position' Spawn Destination.")]
    public Vector3 checkpointOffset;

    public Quaternion SpawnRotation
        => transform.rotation;

    /// <summary>
    /// Adds the offset and a vertical skin-width lift to the checkpoint position; e.g. position
    /// (0,0,0), offset (1,0,0) and skin width 0.08 give (1,0.08,0).
    /// </summary>
    public Vector3 SpawnPosition
        => transform.position + checkpointOffset + PlayerSkinOffset;

    private Vector3 PlayerSkinOffset
    {
        get
        {
            // The fixed 0.08 fallback lets the property be read even when no PlayerManager
            // instance exists.
            if (PlayerManager.HasInstance)
            {
                return new Vector3(0, PlayerManager.SkinWidth, 0);
            }
            else
            {
                return new Vector3(0, 0.08f, 0);
            }
        }
    }

    public override IIdentifiableStateType StateBehaviourType => IdentifiableMap.StateType.Other;


    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawSphere(transform.position, 0.2f);

        Gizmos.color = Color.blue;
        // The mark is drawn only in CheckpointPosition mode, the only mode in which Save passes
        // this checkpoint to SaveManager.
        if (spawnDestination == SpawnDestination.CheckpointPosition)
        {
            GizmosUtility.DrawPositionMark(SpawnPosition);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (PlayerManager.IsPlayer(other))
        {
            Save();
        }
    }

    /// <summary>
    /// Only Bool parameters are accepted; any other type is logged and not forwarded.
    /// </summary>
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
            // The ping's bool value is passed on as the force flag.
            Save(parameter.boolParameter);
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    private void Save(bool force = false)
    {
        if (spawnDestination == SpawnDestination.PlayerPosition)
        {
            SaveManager.Instance.Save(force);
        }
        else
        {
            SaveManager.Instance.Save(this, force);
        }
    }

    /// <summary>
    /// State reads and writes are empty, so nothing is stored per checkpoint.
    /// </summary>
    public override void SetState(IReader reader) 
    {
    }

    public override void GetState(IWriter writer)
    {
    }
}
