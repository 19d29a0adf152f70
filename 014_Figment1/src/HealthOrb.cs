/*
 * Health orb that, after the player picks it up and it reaches the player along a pickup path,
 * waits briefly and then flies to the health bar UI. OnPickup books valuePoints as incoming
 * health. OnOrbCollected starts a short timer, and Update launches FlyToHealthBar when it expires.
 * That method turns on screen-space movement, attaches a pooled trail, registers with the health
 * bar and heals at once. While flying, positions handed to Move are screen coordinates and path
 * samples are converted back to world space. Reaching the destination despawns the orb, and the
 * pending timer is saved with the state.
 */
using System.Collections.Generic;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

/// <summary>
///     A health orb. Spawns on the player.
/// </summary>
public sealed class HealthOrb : Orb
{
    public ExtendedCurve healthBarPathInterpolation;
    public TInterpolator towardsHealthBarInterpolator;

    /// <summary>
    ///     The duration in seconds for this orb to reach <see cref="HealthBarUI" />.
    /// </summary>
    public float towardsHealthBarDuration = 1f;

    /// <summary>
    ///     The duration in seconds for this orb to fade out while reaching <see cref="HealthBarUI" />.
    /// </summary>
    public float trailFadeOutDuration = 1f;

    /// <summary>
    ///     The amount of time in seconds the orb will wait before flying to the <see cref="HealthBarUI" />.
    /// </summary>
    public float waitUntilFlyToBar = 0.12f;

    public VisualTrail trailRenderer;
    public Transform[] trailPoints;
    public List<ParticleSystem> particles;

    /// <summary>
    /// Null means no flight is pending; it is set only by OnOrbCollected and restored by SetState.
    /// </summary>
    private TimeValue? waitUntilFlyTimer;
    public VisualTrail trailInstance;
    /// <summary>
    /// Switches the move curve, the speed and the coordinate space used by both GetPosition
    /// overloads.
    /// </summary>
    private bool towardsHealthBar;
    
    protected override void Start()
    {
        base.Start();

        PoolManager.PreAllocate(trailRenderer);
    }

    protected override void OnTouch()
    {
        IngameUIManager.BarUIs.fading.ShowUI();
    }

    protected override ExtendedCurve MoveInterpolation
    {
        get
        {
            return towardsHealthBar ? healthBarPathInterpolation : base.MoveInterpolation;
        }
    }

    protected override float Speed
    {
        // Speed is progress per second: towardsHealthBarDuration 1 gives 1, so t goes 0 to 1 in
        // one second; duration 0.1 gives 10.
        get { return 1f / (towardsHealthBar ? towardsHealthBarDuration : duration); }
    }

    protected override void OnPickup()
    {
        base.OnPickup();
        // Marks the value as pending; Heal subtracts it again once the health is actually applied.
        PlayerManager.Health.incomingHealth += valuePoints;

        for (int i = 0; i < particles.Count; i++)
        {
            var p = particles[i];
            // Particles are stopped and cleared here and restarted in DoReset when the orb is
            // reused.
            ParticleSystemHelper.StopNonAlloc(p, true, ParticleSystemStopBehavior.StopEmitting);
            ParticleSystemHelper.ClearNonAlloc(p, true);
        }
    }

    protected override void OnOrbCollected()
    {
        PlayerManager.PlayerAppearance.glow.Glow();
        // Example: collected at time 10 with waitUntilFlyToBar 0.12, the flight starts on the
        // first Update at or after 10.12.
        waitUntilFlyTimer = new TimeValue(Time.time + waitUntilFlyToBar, Clock.Normal);
    }

    protected override void Update()
    {
        base.Update();

        if (waitUntilFlyTimer != null)
        {
            if (waitUntilFlyTimer.Value.TimeUntil <= 0f)
            {
                // Cleared before FlyToHealthBar so the flight is launched only once.
                waitUntilFlyTimer = null;
                FlyToHealthBar();
            }
        }
    }

    private void FlyToHealthBar()
    {
        towardsHealthBar = true;

        // The trail comes from the pool at the orb's current position and uses trailPoints[0] and
        // trailPoints[1], so the array needs at least two entries.
        trailInstance = PoolManager.Allocate(trailRenderer, true, Position);
        trailInstance.targetPivot = trailPoints[0];
        trailInstance.targetEnd = trailPoints[1];
        trailInstance.Activate();

        IngameUIManager.BarUIs.healthBar.RegisterOrb(this);

        // Health is applied when the flight starts, not when the orb arrives at the bar.
        Heal();

        // Removing before adding keeps a single subscription if this runs again; Orb clears these
        // subscribers after arrival and on reset.
        OnReachedDestination -= ReachedHealthBar;
        OnReachedDestination += ReachedHealthBar;
        colorInterpolator.SetTarget(0);
        towardsHealthBarInterpolator.SetTarget(1);
    }

    
    protected override void DoReset()
    {
        base.DoReset();

        for (int i = 0; i < particles.Count; i++)
        {
            ParticleSystemHelper.PlayNonAlloc(particles[i], true);
        }

        // The trail is released from the orb and left to fade out toward the health bar's world
        // point.
        if (trailInstance != null)
        {
            trailInstance.Deactivate(trailFadeOutDuration, IngameUIManager.BarUIs.healthBar.worldSpacePoint);
            trailInstance = null;
        }
        // Puts the flight interpolator back to its start so a reused orb does not begin partway
        // through the fade.
        towardsHealthBarInterpolator.SetT(0);
    }

    /// <summary>
    ///     Heals the player with <see cref="Orb.valuePoints" />.
    /// </summary>
    public void Heal()
    {
        var health = PlayerManager.Health;
        
        health.Heal(valuePoints);
        
        // Only reduces pending health while it is positive; with incomingHealth 5 and valuePoints
        // 5 it returns to 0.
        if(health.incomingHealth > 0)
            health.incomingHealth -= valuePoints;
    }

    private void ReachedHealthBar(Orb orb)
    {
        // Despawn returns the orb to the pool and runs DoReset, which does not touch this flag, so
        // it is cleared here.
        Despawn();
        towardsHealthBar = false;
    }

    protected override Vector3 GetPosition(float t)
    {
        Vector3 pos = path.GetDistanceNormalizedPosition(MoveInterpolation.Get(t));
        if (towardsHealthBar)
        {
            // During the flight, path points hold screen coordinates and are converted back to
            // world space here.
            pos = CameraManager.Camera.ScreenToWorldPoint(pos);
        }
        return pos;
    }

    protected override void MoveTransform()
    {
        base.MoveTransform();
    }

    protected override Vector3 GetPosition()
    {
        Vector3 pos = Position;
        if (towardsHealthBar)
        {
            // Move writes this into the path's first point, so during the flight the start point
            // is stored in screen space to match GetPosition(float).
            pos = CameraManager.Camera.WorldToScreenPoint(pos);
        }
        return pos;
    }

    public override void SetState(IReader reader)
    {
        base.SetState(reader);

        TimeValue tval;

        // Reads the presence flag and then the timer, mirroring GetState; when the flag is false
        // the current timer is left unchanged.
        if (reader.ReadBoolean())
        {
            tval = new TimeValue();
            tval.SetState(reader);
            waitUntilFlyTimer = tval;
        }
    }

    public override void GetState(IWriter writer)
    {
        base.GetState(writer);

        writer.Write(waitUntilFlyTimer != null);
        if (waitUntilFlyTimer != null)
        {
            waitUntilFlyTimer.Value.GetState(writer);
        }
    }
}
