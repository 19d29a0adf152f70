/*
 * Base class for step-tile floors. It holds the tile instances, passes lock state on to them, and
 * turns tile events into four trigger collections (activated, deactivated, down, up). Each pair of
 * events is kept mutually exclusive: sending true on one side sends false on the other. Subclasses
 * decide whether a step counts by implementing OnTileChangeAttempt and raising the activation
 * events, and they extend GetState and SetState after the base's four packed flags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ZaldeLix.Identifiable;
using UnityEngine;

public abstract class StepTileController : PingableStateBehaviour
{
    /// <summary>
    /// Filled by subclasses, either from child components or from pooled instances.
    /// </summary>
    public PatternStepTile[] stepTileInstances;
    [SerializeFieldWithName("Activation")]
    public BehaviourTriggerCollection onTileActivate;
    [SerializeFieldWithName("Deactivation")]
    public BehaviourTriggerCollection onTileDeactivate;

    [SerializeFieldWithName("Down")]
    public BehaviourTriggerCollection onTileDown;
    [SerializeFieldWithName("Up")]
    public BehaviourTriggerCollection onTileUp;

    // Manage regular state of bools
    private bool isTileActivated;
    /// <summary>
    /// These flags hold the last value sent on each collection, and Propagate resends them.
    /// </summary>
    private bool isTileDeactivated;
    private bool isTileDown;
    private bool isTileUp;

    // Our dictionary for let's us know which player used which tile, so that we can better
    // Limit their movement pattern on the floor
    private Dictionary<GameObject, PatternStepTile> usedTiles = new Dictionary<GameObject, PatternStepTile>();

    // Checks if all the tiles on the step pad are locked or not
    // Helpful so that we don't accidentally send off a hold input while its
    // loading into the scene
    [ReadOnly]
    public bool isLocked;

    // The amount of tiles we've got down
    protected int successCount;

    #region InstancingMethods
    public virtual int SuccessCount
    {
        get
        {
            return successCount;
        }
        set
        {
            successCount = value;
        }
    }

    /// <summary>
    /// Called by a tile when it tries to change state; true tells the tile the move was accepted.
    /// </summary>
    public abstract bool OnTileChangeAttempt(PatternStepTile tile, PatternStepTile.TileState lastState, PatternStepTile.TileState newState);
    #region IOMethods
    /// <summary>
    /// Sending true also sends false on the deactivation side; that call passes false, so it does
    /// not call back here and the two cannot loop.
    /// </summary>
    protected void InvokeTileActivated(bool value)
    {
        isTileActivated = value;
        onTileActivate.Invoke(this, isTileActivated);

        // You can't be both activated and deactivated at the same time
        if (isTileActivated)
            InvokeTileDeactivated(false);
    }

    protected void InvokeTileDeactivated(bool value)
    {
        isTileDeactivated = value;
        onTileDeactivate.Invoke(this, isTileDeactivated);

        // You can't be both activated and deactivated at the same time
        if (isTileDeactivated)
            InvokeTileActivated(false);
    }

    /// <summary>
    /// Same pairing for the down and up events.
    /// </summary>
    protected void InvokeTileDown(bool value) {
        isTileDown = value;
        onTileDown.Invoke(this, isTileDown);

        if (isTileDown)
            InvokeTileUp(false);
    }

    protected void InvokeTileUp(bool value) {
        isTileUp = value;
        onTileUp.Invoke(this, isTileUp);

        if (isTileUp)
            InvokeTileDown(false);
    }
    #endregion

    /// <summary>
    /// Each collider's GameObject may hold one tile at a time. Entering succeeds only when it holds
    /// none, and leaving succeeds only for the tile it holds; every other call returns false and
    /// leaves the map unchanged.
    /// </summary>
    public virtual bool OccupyTile(PatternStepTile tile, bool entering, Collider col)
    {
        PatternStepTile found = null;
        usedTiles.TryGetValue(col.gameObject, out found);

        if (entering)
        {
            if (found == null)
            {
                usedTiles[col.gameObject] = tile;
                return true;
            }
        }
        else
        {
            if (found == tile)
            {
                return (usedTiles.Remove(col.gameObject));
            }
        }
        return false;
    }

    /// <summary>
    /// Only Down and Up raise events; any other state is ignored.
    /// </summary>
    public virtual void OnTileStartMove(PatternStepTile.TileState direction) {
        switch (direction) {
            case PatternStepTile.TileState.Down:
                InvokeTileDown(true);
                break;
            case PatternStepTile.TileState.Up:
                InvokeTileUp(true);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Resets the count, sets every tile's lock, and only then sets corner blockers in a second
    /// pass, so each tile's blockers are set after every tile has its new lock state.
    /// </summary>
    public virtual void LockAll(bool state = true)
    {
        successCount = 0;
        for (int i = 0; i < stepTileInstances.Length; i++)
        {
            stepTileInstances[i].Lock(state);
        }
        for (int i = 0; i < stepTileInstances.Length; i++)
        {
            stepTileInstances[i].SetupCornerBlockers();
        }
        isLocked = state;
    }
    #endregion
    #region PingableStuff

    #region StateMethods

    /// <summary>
    /// Lets subclasses reach PingableStateBehaviour.Ping directly and accept more parameter types
    /// than this class's Bool-only filter allows.
    /// </summary>
    protected void BasePing(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        base.Ping(sender, parameter, animationDelay, index);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                BasePing(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    /// <summary>
    /// A Bool ping locks the tiles on true and unlocks them on false.
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.Bool:
                LockAll(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }
    #endregion

    #region ActivationStuff
    /// <summary>
    /// Four flags packed by BooleanWriter; SetState must read them in this same order.
    /// </summary>
    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        var boolWriter = new ZaldeLix.State.BooleanWriter(writer);
        boolWriter.Write(isTileActivated);
        boolWriter.Write(isTileDeactivated);
        boolWriter.Write(isTileDown);
        boolWriter.Write(isTileUp);

        boolWriter.Close();
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        var boolReader = new ZaldeLix.State.BooleanReader(reader);
        isTileActivated = boolReader.Read();
        isTileDeactivated = boolReader.Read();
        isTileDown = boolReader.Read();
        isTileUp = boolReader.Read();
    }

    /// <summary>
    /// Resends the last value of each event so receivers can sync up, for example after a state
    /// load.
    /// </summary>
    public override void Propagate()
    {
        onTileActivate.Propagate(this, isTileActivated);
        onTileDeactivate.Propagate(this, isTileDeactivated);
        onTileDown.Propagate(this, isTileDown);
        onTileUp.Propagate(this, isTileUp);
    }

    public override IEnumerable<IActivationNode> Receivers => base.Receivers
                        .Concat(onTileActivate.Receivers)
                        .Concat(onTileDeactivate.Receivers)
                        .Concat(onTileDown.Receivers)
                        .Concat(onTileUp.Receivers);
    #endregion
    #endregion
}
