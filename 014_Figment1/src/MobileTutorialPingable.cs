/*
 * Watches input and inventory events and fires the matching trigger collections, passing this
 * behaviour as the sender. OnPlayerMove fires only for the first movement. The flag that tracks
 * this is saved and loaded through GetState and SetState, so a restored game does not fire it
 * again. Dodge and attack fire on every frame in which their action reads true.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
/// This class integrates with several subsystems to control
/// the input tutorial that teaches mobile players.
/// </summary>
public class MobileTutorialPingable : ErrorLessStateBehaviour
{
    [SerializeField] BehaviourTriggerCollection OnPlayerMove;
    bool playerHasMoved;
    [SerializeField] BehaviourTriggerCollection OnInventoryOpened;
    [SerializeField] BehaviourTriggerCollection OnInventoryClosed;
    [SerializeField] BehaviourTriggerCollection OnPlayerDodge;
    [SerializeField] BehaviourTriggerCollection OnPlayerAttack;

    bool swordWasVisible = false;


    protected override void Start()
    {
        base.Start();
        PlayerManager.Inventory.InventoryChanged += OnInventoryStateChanged;
    }

    void Update()
    {
        // playerHasMoved makes this fire once per saved state.
        if (InputManager.PrimaryVelocityActive && !playerHasMoved)
        {
            playerHasMoved = true;
            OnPlayerMove.Invoke(this, true, default);
        }

        if (InputManager.GameAction.Dodge)
        {
            OnPlayerDodge.Invoke(this, true, default);
        }

        if (InputManager.GameAction.Attack)
        {
            OnPlayerAttack.Invoke(this, true, default);
        }
    }

    void OnInventoryStateChanged(InventoryUpdateState state)
    {
        // Opened and Closed each have their own collection, and other states are ignored.
        if (state == InventoryUpdateState.Opened)
        {
            OnInventoryOpened.Invoke(this, true, default);
        }
        if (state == InventoryUpdateState.Closed)
        {
            OnInventoryClosed.Invoke(this, true, default);
        }
    }

    public override void SetState(IReader reader)
    {
        // Reads the single boolean written by GetState, in the same order.
        playerHasMoved = reader.ReadBoolean();
    }

    public override void GetState(IWriter writer)
    {
        writer.Write(playerHasMoved);
    }
}
