/*
 * Spawns darkness waves from a pool at a fixed interval while active, each running between the
 * configured start and end points with the shared DarknessData. Pings toggle or set activity, or
 * fade out every live wave. Each wave that reaches its end fires onForwardReached and leaves the
 * live set, and an optional spawn limit turns the spawner off after a count. Save state holds the
 * flags, each live wave's own state and the time left until the next spawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

public sealed class DarknessSpawner : PingableStateBehaviour, IActivationNode
{
    [Serializable]
    public struct DarknessPoints
    {
        public Transform start, end;
    }

    [Serializable]
    public class DarknessData
    {
        public Transform[] blockers;
        public float[] blockerScales;
        public DarknessPoints points;
        public Vector2 size;

        [Tooltip("Amount of darkness")]
        public int amount;

        public float durationForward;
        public float delayForward;
        public ExtendedCurve interpolationForward;
        public ExtendedCurve fadeCurve;

        public int damage = 1;
        public int deactivateAfterSpawns = -1;

        public float shadowOffset = 0.25f;
    }

    public Darkness darknessPrefab;
    public DarknessData setup;
    public BehaviourTriggerCollection onForwardReached;
    public BehaviourTriggerCollection onBackwardsReached;
    public bool active, resetTimerOnActivation;

    private int spawns = 0;
    private float nextSpawn = 0;
    private bool isMovingForward, wasForwardReached, wasBackwardsReached;
    private Action<Darkness> onPathEndAction;

    /// <summary>
    /// Spreads the amount of waves over one delay plus travel time: duration 4, delay 2 and amount
    /// 3 give 2 seconds. With amount 0 the divisor is Mathf.Epsilon, and any positive sum overflows
    /// to infinity.
    /// </summary>
    public float TimeBetweenSpawns { get { return (setup.durationForward + setup.delayForward) / (setup.amount + Mathf.Epsilon); } }
    readonly HashSet<Darkness> darknessObjects = new HashSet<Darkness>();

    private void Awake()
    {
        isMovingForward = true;
        wasForwardReached = false;
        wasBackwardsReached = false;
        onPathEndAction = OnPathEnd;
        CheckPoints();
    }

    protected override void Start()
    {
        base.Start();
        // The pool size is the spawn limit with a minimum of 1, so the default of -1 preallocates
        // one wave.
        PoolManager.PreAllocate(darknessPrefab, Mathf.Max(1, setup.deactivateAfterSpawns));
        ActivatableManager.RegisterSender(this);
    }

    public override void Propagate()
    {
        // Awake sets isMovingForward to true and both reached flags to false; SetState can load
        // other values.
        onForwardReached.Propagate(this, !isMovingForward && wasForwardReached);
        onBackwardsReached.Propagate(this, isMovingForward && wasBackwardsReached);
    }

    public void OnValidate()
    {
        if (setup.blockerScales == null || setup.blockers == null)
            return;

        if (setup.blockerScales.Length == setup.blockers.Length)
            return;

        // On a length mismatch, the scales are replaced by one entry of 1 per blocker.
        setup.blockerScales = new float[setup.blockers.Length];
        for (int i = 0; i < setup.blockerScales.Length; i++)
            setup.blockerScales[i] = 1f;
    }

    public void OnPathEnd(Darkness darkness)
    {
        // Fires for every wave that reaches its end, not just the first.
        onForwardReached.Invoke(this, true);
        darknessObjects.Remove(darkness);
    }

    private void Update()
    {
        // Catches up after late frames by handling each elapsed interval. The timer advances even
        // while inactive, so activating later releases no backlog; resetTimerOnActivation instead
        // restarts the timer at the moment of activation.
        while (Time.time >= nextSpawn)
        {
            if (active) SpawnDarkness();
            // A non-positive interval would never move nextSpawn forward, so the loop stops after
            // one pass.
            if (TimeBetweenSpawns <= 0f) break;
            nextSpawn += TimeBetweenSpawns;
        }
    }

    public Darkness SpawnDarkness()
    {
        Darkness darkness = PoolManager.Allocate(darknessPrefab);
        darkness.Activate(setup, onPathEndAction);
        darknessObjects.Add(darkness);

        spawns++;

        // A limit of 0 or less means no limit. Otherwise, reaching the limit switches the spawner
        // off, which also resets the counter.
        if (setup.deactivateAfterSpawns > 0 && spawns >= setup.deactivateAfterSpawns)
        {
            ActivateDarkness(false);
        }

        return darkness;
    }

    public void ActivateDarkness(bool state)
    {
        active = state;
        // Every toggle restarts the spawn limit count from zero.
        spawns = 0;

        if (resetTimerOnActivation)
        {
            nextSpawn = Time.time;
        }
    }

    /// <summary>
    /// Only pings with no parameter, a bool or a reset are passed on; any other type logs an error.
    /// </summary>
    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
            case PingParameterType.Reset:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    /// <summary>
    /// No parameter toggles activity, a bool sets it, and a reset fades out the live waves.
    /// </summary>
    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                ActivateDarkness(!active);
                break;

            case PingParameterType.Bool:
                ActivateDarkness(parameter.boolParameter);
                break;

            case PingParameterType.Reset:
                ResetDarkness();
                break;

            default:
                LogWrongTypeError(parameter);
                return;
        }
    }

    /// <summary>
    /// Soft reset: each wave fades out and then frees itself.
    /// </summary>
    private void ResetDarkness()
    {
        foreach (var item in darknessObjects)
        {
            item.ResetDarkness();
        }
    }

    /// <summary>
    /// Hard reset: live waves go back to the pool at once, without a fade or path-end callbacks.
    /// </summary>
    private void ResetImmediate()
    {
        foreach (var item in darknessObjects)
        {
            PoolManager.Free(item);
        }

        darknessObjects.Clear();
    }

    public override IEnumerable<IActivationNode> Receivers { get { return LinqExtensions.Enumerable.Concat(onForwardReached.Receivers, onBackwardsReached.Receivers); } }

    public override void SetState(IReader reader)
    {
        // Live waves are cleared first, so the loaded ones replace them instead of adding to them.
        ResetImmediate();

        BooleanReader flags = new BooleanReader(reader);
        active = flags.Read();
        isMovingForward = flags.Read();
        wasForwardReached = flags.Read();
        wasBackwardsReached = flags.Read();
        bool hasWaves = flags.Read();

        // The count and timer are present only when GetState wrote them under the same condition.
        if (active || hasWaves)
        {
            int count = reader.ReadByte();

            // SpawnDarkness activates each wave from the setup before its saved state is applied,
            // and each such wave also counts toward the spawn limit.
            for (int i = 0; i < count; i++)
                SpawnDarkness().SetState(reader);

            // The timer is stored relative to the time of saving, so it resumes with the same
            // remaining delay.
            nextSpawn = Time.time + reader.ReadSingle();
        }
    }

    public override void GetState(IWriter writer)
    {
        BooleanWriter flags = new BooleanWriter(writer);
        flags.Write(active);
        flags.Write(isMovingForward);
        flags.Write(wasForwardReached);
        flags.Write(wasBackwardsReached);
        // Waves still travelling after the spawner turned off are saved too.
        flags.Write(darknessObjects.Count > 0);
        flags.Close();

        if (active || darknessObjects.Count > 0)
        {
            writer.WriteByte(darknessObjects.Count);

            foreach (Darkness darkness in darknessObjects)
                darkness.GetState(writer);

            writer.Write(nextSpawn - Time.time);
        }
    }

    private void CheckPoints()
    {
        // Amounts to either point missing; both points are then looked up from the child
        // BezierLine, replacing any point that was set.
        if ((setup.points.start == null && setup.points.end == null) ||
            (setup.points.start == null && setup.points.end != null) ||
            (setup.points.start != null && setup.points.end == null))
        {
            setup.points.start = transform.Find("BezierLine/BezierPoint00");
            setup.points.end = transform.Find("BezierLine/BezierPoint01");
        }
    }

    #region Editor
    private void OnDrawGizmos()
    {
        if (setup == null || setup.blockerScales == null) return;
        CheckPoints();

        DrawDarknessPoints();

        Gizmos.color = new Color(1f, 2f, 0f, 0.95f);
        for (int i = 0; i < setup.blockers.Length; i++)
        {
            if (setup.blockers[i] != null)
                Gizmos.DrawWireCube(setup.blockers[i].position, Vector3Utility.one * 2f * setup.blockerScales[i]);
        }
    }

    private void DrawDarknessPoints()
    {
        Vector3 start = setup.points.start.position;
        Vector3 end = setup.points.end.position;

        Gizmos.color = new Color(2f, 0f, 2f, 0.95f);
        Gizmos.DrawLine(start, end);

        Gizmos.color = new Color(0f, 2f, 0f, 0.95f);
        Gizmos.DrawSphere(start, 0.5f);

        Gizmos.color = new Color(2f, 0f, 0f, 0.95f);
        Gizmos.DrawSphere(end, 0.5f);
    }

    private void OnDrawGizmosSelected()
    {
        if (setup == null)
            return;

        Color previousColor = Gizmos.color;
        Gizmos.color = new Color(0f, 0f, 0f, 0.75f);

        // Previews the shadow plane at the same offset below that DarknessWaveAppearance uses for
        // its shadow.
        Vector3 position = transform.position - Vector3Utility.up * setup.shadowOffset;
        Vector3 scale = new Vector3(10f, 0.01f, 10f);
        Gizmos.DrawCube(position, scale);

        Gizmos.color = previousColor;
    }
    #endregion Editor
}
