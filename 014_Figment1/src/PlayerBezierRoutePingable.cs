/*
 * Adapts the bezier route follower to the player. A route starts only while PlayerManager allows
 * auto-walking, and starting marks the player as BezierWalking. Stop clears that mark. Every
 * animator move forces the player's movement speed from a curve sampled at route progress t.
 */
using UnityEngine;
using ZaldeLix.Utility;

public sealed class PlayerBezierRoutePingable : NpcBezierRoutePingable
{
    public ExtendedCurve moveSpeed;

    protected override void Reset()
    {
        base.Reset();
        bezierLine = GetComponentInChildren<BezierLine>();
        rotationCatchUpSpeed = 800;
        useNpcWalkOvershootTime = false;

        // Default speed profile: 0.4 at both ends and 1.0 from t 0.2 to 0.8, so the player eases
        // in and out of the route.
        AnimationCurve animationCurve = new AnimationCurve();
        animationCurve.AddKey(0, 0.4f);
        animationCurve.AddKey(0.2f, 1.0f);
        animationCurve.AddKey(0.8f, 1.0f);
        animationCurve.AddKey(1, 0.4f);

        moveSpeed = new ExtendedCurve(animationCurve, ExtendedCurve.AnimationCurveSettings.StretchTime);
        npcWalk = FindObjectOfType<PlayerAnimationWalk>();
    }

    protected override void Start()
    {
        if (bezierLine == null)
            bezierLine = GetComponentInChildren<BezierLine>();

        if (npcWalk == null)
            npcWalk = PlayerManager.AnimationWalk;

        base.Start();
        // Set after base.Start; the route reads this field only while useNpcWalkOvershootTime is
        // false, which is how Reset leaves it.
        overshootTime = 0;
    }

    protected override void AnimatorMove(Animator animator)
    {
        if(state == RouteState.Stopped || state == RouteState.None)
            return;

        PlayerManager.Movement.ForceSpeed(Mathf.Clamp01(moveSpeed.Get(t)));
        base.AnimatorMove(animator);
    }

    protected override void Stop()
    {
        PlayerManager.RemoveState(PlayerState.BezierWalking);
        base.Stop();
    }

    protected override void StartForward()
    {
        if(PlayerManager.CanAutoWalk)
        {
            PlayerManager.AddState(PlayerState.BezierWalking);
            base.StartForward();
        }
    }

    protected override void StartReverse()
    {
        if (PlayerManager.CanAutoWalk)
        {
            PlayerManager.AddState(PlayerState.BezierWalking);
            base.StartReverse();
        }
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        base.SetState(reader);

        // Loading does not go through StartForward or StartReverse, so the BezierWalking mark is
        // re-added here for a restored moving route.
        if(state == RouteState.MovingForward ||  state == RouteState.MovingBackwards)
            PlayerManager.AddState(PlayerState.BezierWalking);
    }
}
