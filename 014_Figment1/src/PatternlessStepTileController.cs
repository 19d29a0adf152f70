/// <summary>
/// Runs a step-tile floor with no pattern: at Start it takes every child tile, makes each one a
/// PlayerValid tile in the up state, unlocks them and enables them. Any fresh step on a tile that
/// is up and not highlighted raises SuccessCount and fires activation, and there is no target,
/// completion or failure. Saved state is the base flags followed by each child tile in child order.
/// </summary>
public sealed class PatternlessStepTileController : StepTileController
{
    protected override void Start()
    {
        base.Start();
        // Tiles come from the hierarchy, so their order follows the children and is also the order
        // used by GetState and SetState.
        stepTileInstances = GetComponentsInChildren<PatternStepTile>();
        for (int i = 0; i < stepTileInstances.Length; i++)
        {
            stepTileInstances[i].SetUp(this, PatternStepTileController.TileLayout.TileType.PlayerValid, PatternStepTile.TileState.Up);
        }
        LockAll(false);
        // Start enables every tile; SetTilesActive(false) can disable them later.
        SetTilesActive(true);
    }

    public void SetTilesActive(bool state)
    {
        for(int i = 0; i < stepTileInstances.Length; i++)
        {
            stepTileInstances[i].enabled = state;
        }
    }
    #region StateMethods
    /// <summary>
    /// Reads each tile in the same order GetState writes them, so the children must not be
    /// reordered between a save and a load.
    /// </summary>
    public override void SetState(ZaldeLix.State.IReader reader)
    {
        base.SetState(reader);
        for (int i = 0; i < stepTileInstances.Length; i++)
        {
            stepTileInstances[i].SetState(reader);
        }
    }
    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        base.GetState(writer);
        for (int i = 0; i < stepTileInstances.Length; i++)
        {
            stepTileInstances[i].GetState(writer);
        }
    }
    #endregion
    public override bool OnTileChangeAttempt(PatternStepTile tile, PatternStepTile.TileState lastState, PatternStepTile.TileState newState)
    {
        if (newState == PatternStepTile.TileState.Down)
        {
            // Same acceptance rule as the pattern controller: the tile must be up, not highlighted
            // and not Invalid.
            if (!tile.isHighlighted && lastState == PatternStepTile.TileState.Up && tile.type != PatternStepTileController.TileLayout.TileType.Invalid)
            {
                SuccessCount++;
                InvokeTileActivated(true);
                return true;
            }
            else
            {
                // A rejected step lowers the count only on a highlighted tile, and nothing locks
                // or fails here.
                if (tile.isHighlighted)
                {
                    SuccessCount--;
                    InvokeTileDeactivated(true);
                }
            }
        }
        return false;
    }
}
