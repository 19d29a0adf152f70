/*
 * Lets the player push or pull a grid mover along the axis running from the player to the object.
 * When use begins, HandleBeingUsedChanged stores that XZ axis and enters Holding, and Update then
 * steps a small state machine once per frame. The input, projected onto the axis, must stay past
 * the threshold with the same sign for minimumMoveDuration before PlayerMove is requested. While
 * the mover runs, the player is carried along at a fixed offset. When the mover stops, the machine
 * returns to Holding, and releasing the use input drops it to Idle.
 */
using UnityEngine;
using ZaldeLix;


[RequireComponent(typeof(GridMoverPingable), typeof(Interactable))]
public sealed class GridMoverUseable : UseableRelay
{
    private enum GridMoveState
    {
        Idle,
        Holding,
        Pulling,
        Moving
    }

    /// <summary>
    /// Minimum absolute dot product of the input with the axis that counts as a push (positive) or
    /// a pull (negative).
    /// </summary>
    private const float MOVE_THRESHOLD = 0.5f;

    /// <summary>
    /// Seconds the input must stay past the threshold, with the same sign, before the move starts.
    /// </summary>
    public float minimumMoveDuration = .3f;

    private Transform gridMoverTransform;
    private GridMoverPingable gridMover;
    private float moveObjectTime;
    private int pullDirection;
    private Vector2 currentDirection;
    private Vector3 playerOffset;

    private GridMoveState state;

    void Awake()
    {  
        gridMover = GetComponent<GridMoverPingable>();
        gridMoverTransform = gridMover.GetComponent<Transform>();
        state = GridMoveState.Idle;
    }

    void Update()
    {
        HandleState();
    }

    private void HandleState()
    {
        switch (state)
        {
            case GridMoveState.Holding:
                HandleHolding();
                break;
            case GridMoveState.Pulling:
                HandlePulling();
                break;
            case GridMoveState.Moving:
                HandleMoving();
                break;
        }
    }

    private void HandleHolding()
    {
        if (!PlayerManager.Parameters.GetBool(PlayerAnimatorParameter.PrimaryUseHeld))
        {
            state = GridMoveState.Idle;
            PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.UsingGridMover, false);
            return;
        }

        var dot = GetPullDot();
        // No new move is started while the mover is still running.
        if (Mathf.Abs(dot) >= MOVE_THRESHOLD && !gridMover.IsRunning)
        {
            moveObjectTime = Time.time + minimumMoveDuration;
            // Example: a dot of -0.8 gives pullDirection -1, so the move goes along the reversed
            // axis, toward the player.
            pullDirection = Mathf.RoundToInt(Mathf.Sign(dot));
            state = GridMoveState.Pulling;
        }
    }

    private void HandlePulling()
    {
        var dot = GetPullDot();
        // Easing off or reversing the input before the deadline cancels the pending move and
        // returns to Holding.
        if (Mathf.Abs(dot) < MOVE_THRESHOLD || Mathf.RoundToInt(Mathf.Sign(dot)) != pullDirection)
        {
            state = GridMoveState.Holding;
            return;
        }

        if (Time.time >= moveObjectTime)
        {
            gridMover.PlayerMove(currentDirection * pullDirection, BreakInteraction);
            // The offset is captured once, so HandleMoving can keep the player at the same spot
            // relative to the mover.
            playerOffset = PlayerManager.Position - gridMoverTransform.position;
            state = GridMoveState.Moving;
        }
    }

    private float GetPullDot() {
        if (!InputManager.PrimaryVelocityActive)
        {
            return 0f;
        }
        var flatRotation = CameraManager.FlatRotation * InputManager.PrimaryVelocity;
        return Vector2.Dot(flatRotation.xz(), currentDirection);
    }

    private void HandleMoving()
    {
        if (gridMover.IsRunning)
        {
            PlayerManager.Position = gridMoverTransform.position + playerOffset;
        }
        else
        {
            state = GridMoveState.Holding;
        }
    }

    protected override void HandleBeingUsedChanged()
    {
        base.HandleBeingUsedChanged();
        if (BeingUsed)
        {
            // Axis from player to object on XZ; it is normalized, so the dot does not depend on
            // the player's distance.
            currentDirection = (gridMover.Position - PlayerManager.Position).xz().normalized;
            state = GridMoveState.Holding;
            PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.UsingGridMover, true);
        }
        else
        {
            state = GridMoveState.Idle;
            PlayerManager.Parameters.SetBool(PlayerAnimatorParameter.UsingGridMover, false);
        }
    }
}
