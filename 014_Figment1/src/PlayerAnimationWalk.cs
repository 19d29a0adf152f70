/*
 * Adapts the NPC walk to the player by routing Position and Rotation through PlayerManager and
 * lifting the movement offset by the player's skin width. No state is kept, so GetState and
 * SetState do nothing.
 */
using ZaldeLix.Utility;
using UnityEngine;

public sealed class PlayerAnimationWalk : NpcAnimationWalk
{
    public override ZaldeLix.Identifiable.IIdentifiableStateType StateBehaviourType => ZaldeLix.Identifiable.IIdentifiableStateType.NoSaveStateAndNoIdentifier;

    protected override Vector3 Offset => Vector3Utility.up * PlayerManager.SkinWidth;

    public override Vector3 Position
    {
        get => PlayerManager.Position;
        set => PlayerManager.Position = value;
    }

    public override Quaternion Rotation
    {
        get => PlayerManager.Rotation;
        set => PlayerManager.Rotation = value;
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        //Empty
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        //Empty
    }
}
