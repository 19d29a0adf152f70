/*
 * Moves the player onto this object's transform when pinged. Ping and AppearPinged accept only
 * parameters of type None and log a wrong-type error for anything else. Ping passes valid pings to
 * the base class. AppearPinged places and rotates the player, then optionally warps the companion
 * by companionOffset and the camera. SetState and GetState are empty, so nothing is saved.
 */
using ZaldeLix.Identifiable;
using UnityEngine;

public sealed class PlayerWarpPingable : PingableStateBehaviour
{
    [Tooltip("If true, warps the camera to its target after moving the player. If false, the camera behaves as normal.")]
    public bool warpCompanion = true;

    public bool warpCamera;
    public Vector3 companionOffset;

    public override IIdentifiableStateType StateBehaviourType => IdType.PingTeleportType;

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        if (parameter.parameterType == PingParameterType.None)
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
        if (parameter.parameterType == PingParameterType.None)
        {
            // Raised by SkinWidth: a target at y 3 with a skin width of 0.08 puts the player at y
            // 3.08.
            PlayerManager.Position = CachedTransform.position + new Vector3(0, PlayerManager.SkinWidth, 0);
            PlayerManager.Rotation = CachedTransform.rotation;
            if (warpCompanion)
                CompanionManager.Warp(companionOffset);

            if (warpCamera)
                CameraManager.CameraController.Warp();
        }
        else
        {
            LogWrongTypeError(parameter);
        }
    }

    public override void SetState(ZaldeLix.State.IReader reader) { }
    public override void GetState(ZaldeLix.State.IWriter writer) { }
}
