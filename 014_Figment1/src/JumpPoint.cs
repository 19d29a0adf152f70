/*
 * A jump hub the player leaves by walking out of a circle. Each frame it tests whether the player
 * was inside last frame and is outside now. On that exit it picks the connection whose target
 * direction best matches the exit direction and starts a jump. Arriving at a JumpPoint calls
 * OnPointReachedCallback, which marks it completed and fires onPointReached. Enabled and the
 * completed flag are saved in one byte.
 */
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

public sealed class JumpPoint : ActivatableStateBehaviour, IJumpTarget
{
    public float radius;

    public JumpPointConnection[] connections;

    public BehaviourTriggerCollection onPointReached;

    private bool hasJumpCompleted = false;
    private bool containsPlayer = false;

    public bool HasJumpCompleted
    {
        get { return hasJumpCompleted; }
        set { hasJumpCompleted = value; }
    }

    public override IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return onPointReached.Receivers;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        HasJumpCompleted = false;
    }
    protected override void Start()
    {
        base.Start();
        // The inside flag is seeded here and again after each load. Otherwise a load that moves
        // the player out of the circle would read as an exit and launch a jump.
        containsPlayer = IsInCircle(PlayerManager.Position);

        SaveManager.OnPostLoad += HandlePostLoad;
        ActivatableManager.RegisterSender(this);
    }
    private void HandlePostLoad()
    {
        containsPlayer = IsInCircle(PlayerManager.Position);
    }
    private void Update()
    {
        HandleEnterExit();
    }
    public override void Propagate()
    {
        base.Propagate();
        onPointReached.Propagate(this, HasJumpCompleted);
    }
    public override void SetState(IReader reader)
    {
        byte state = reader.ReadByte();
        // Index 0 holds Enabled and index 1 holds HasJumpCompleted. GetState must write them at
        // the same indices.
        Enabled = state.Get(0);
        HasJumpCompleted = state.Get(1);
    }
    public override void GetState(IWriter writer)
    {
        byte state = 0;
        state = state.Set(0, Enabled);
        state = state.Set(1, HasJumpCompleted);
        writer.Write(state);
    }
    private void HandleEnterExit()
    {
        Vector3 pos = PlayerManager.Position;
        bool playerInside = IsInCircle(pos);
        if (containsPlayer && !playerInside)
            CheckJump(pos);
        containsPlayer = playerInside;
    }

    private void CheckJump(Vector3 position)
    {
        // The appearance state and the player's ability to jump both gate the launch. An exit that
        // fails them is lost, because containsPlayer still updates.
        if (!AppearEnabled || !PlayerManager.CanJump)
            return;

        JumpPointConnection connection = FindConnection(position);
        if (connection != null)
            PlayerManager.Jumping.Jump(connection.CreateJump(PlayerManager.Position));
    }
    public void OnPointReachedCallback()
    {
        hasJumpCompleted = true;
        onPointReached.Invoke(this, true);
    }
    private JumpPointConnection FindConnection(Vector3 position)
    {
        Vector2 origin = CachedTransform.position.xz();
        Vector2 targetDir = position.xz() - origin;

        JumpPointConnection bestCandiate = null;
        float minAngle = float.PositiveInfinity;
        for (int i = 0; i < connections.Length; i++) {
            float angle = Vector2.Angle(targetDir, connections[i].target.position.xz() - origin);
            // Angles are in degrees, and connection.angle is a full cone width. At 30, exits
            // within 15° either side qualify. Among those, the smallest angle wins, with ties
            // going to the earlier entry, and null means no jump.
            if (2f * angle < connections[i].angle && angle < minAngle) {
                minAngle = angle;
                bestCandiate = connections[i];
            }
        }
        return bestCandiate;
    }

    private bool IsInCircle(Vector3 position)
    {
        return
         Mathf.Abs(position.y - CachedTransform.position.y) <= 1f &&
         VectorUtility.SquareDistanceXZ(position, CachedTransform.position) < radius * radius;
    }

    /// <summary>
    /// Both overrides do nothing, so enabled and appearance changes cause no visual change here.
    /// </summary>
    protected override void HandleEnabledChanged(ErrorLessStateBehaviour sender, float animationDelay) {}
    
    protected override void HandleAppearanceChanged(ErrorLessStateBehaviour sender, bool enabled) {}

    public void ResetJump()
    {
        // Called before a new jump toward this point, so the completion flag reflects only the
        // latest arrival.
        HasJumpCompleted = false;
    }
}
