/*
 * Holds one serializable set of camera instructions: a target, how to move and zoom toward it, a
 * delay, and triggers for when the target is reached or loses focus. Each optional setting pairs a
 * value with a HasValue flag. The matching property returns null when the flag is off, which
 * leaves the choice to the code that reads it. The position, zoom and size queries forward to the
 * target, with overloads that take a different ICameraTarget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

[Serializable]
public sealed class CameraBehaviour
{
    public CameraTarget target;

    /// <summary>
    /// Mode, interpolation and duration are set by default, while the speed and smooth time flags
    /// start off, so a new instance reports only those first three.
    /// </summary>
    public bool moveModeHasValue = true;

    public TargetMode moveMode = TargetMode.Interpolate;
    
    public bool moveInterpolationHasValue = true;

    public Interpolation moveInterpolation = Interpolation.EaseInOut;

    public bool moveDurationHasValue = true;

    public float moveDuration = 1f;

    public bool zoomModeHasValue = true;

    public TargetMode zoomMode = TargetMode.Interpolate;
    
    public bool zoomInterpolationHasValue = true;

    public Interpolation zoomInterpolation = Interpolation.EaseInOut;

    public bool zoomDurationHasValue = true;

    public float zoomDuration = 1f;

    public bool ignoreTimeScale;

    public bool moveSpeedHasValue;
    public float moveSpeed;

    public bool moveSmoothTimeHasValue;
    public float moveSmoothTime;

    public bool zoomSpeedHasValue;
    public float zoomSpeed;

    public bool zoomSmoothTimeHasValue;
    public float zoomSmoothTime;

    public float delay;

    public BehaviourTriggerCollection onTargetReachedOrLostFocus =
        new BehaviourTriggerCollection("On Target Reached or Lost Focus");

    /// <summary>
    /// Unlike the other queries, this one has no overload for another target and always asks the
    /// serialized one.
    /// </summary>
    public Vector3? GetTargetOffset(Vector3 defaultOffset)
    {
        return target.GetTargetOffset(defaultOffset);
    }
    
    public float? GetTargetZoom()
    {
        return GetTargetZoom(target);
    }

    public float? GetTargetZoom(ICameraTarget target)
    {
        return target.GetTargetZoom();
    }

    public float? GetOrthographicSize(float defaultSize)
    {
        return GetOrthographicSize(target, defaultSize);
    }

    public float? GetOrthographicSize(ICameraTarget target, float defaultSize)
    {
        return target.GetOrthographicSize(defaultSize);
    }

    public Vector3? GetTargetPosition(Vector3 defaultPosition)
    {
        return GetTargetPosition(defaultPosition, target);
    }

    public Vector3? GetTargetPosition(Vector3 defaultPosition, ICameraTarget target)
    {
        return target.GetTargetPosition(defaultPosition);
    }

    public CameraTarget Target
    {
        get { return target; }
    }

    public TargetMode? MoveMode
    {
        // The cast to a nullable type gives both branches of the conditional one shared type.
        get { return moveModeHasValue ? moveMode : (TargetMode?) null; }
    }

    public float? MoveSpeed
    {
        // Only move speed passes through MathUtility.Safe before it is returned.
        get { return moveSpeedHasValue ? MathUtility.Safe(moveSpeed) : (float?) null; }
    }

    public float? MoveSmoothTime
    {
        get { return moveSmoothTimeHasValue ? moveSmoothTime : (float?) null; }
    }

    public Interpolation? MoveInterpolation
    {
        get { return moveInterpolationHasValue ? moveInterpolation : (Interpolation?) null; }
    }

    public float? MoveDuration
    {
        get { return moveDurationHasValue ? moveDuration : (float?) null; }
    }

    public TargetMode? ZoomMode
    {
        get { return zoomModeHasValue ? zoomMode : (TargetMode?) null; }
    }

    public float? ZoomSpeed
    {
        get { return zoomSpeedHasValue ? zoomSpeed : (float?) null; }
    }

    public float? ZoomSmoothTime
    {
        get { return zoomSmoothTimeHasValue ? zoomSmoothTime : (float?) null; }
    }

    public Interpolation? ZoomInterpolation
    {
        get { return zoomInterpolationHasValue ? zoomInterpolation : (Interpolation?) null; }
    }

    public float? ZoomDuration
    {
        get { return zoomDurationHasValue ? zoomDuration : (float?) null; }
    }
    
    public float Delay
    {
        get { return delay; }
    }

    private CameraTarget CameraTarget
    {
        get { return target; }
    }

    /// <summary>
    /// Fires the trigger collection with value true and no animation delay, whichever of the two
    /// events happened.
    /// </summary>
    public void ReachedTargetOrLostFocus(ErrorLessStateBehaviour sender)
    {
        onTargetReachedOrLostFocus.Invoke(sender, true, 0f);
    }
    
    public IEnumerable<IActivationNode> Recievers
    {
        get { return onTargetReachedOrLostFocus.Receivers; }
    }
}
