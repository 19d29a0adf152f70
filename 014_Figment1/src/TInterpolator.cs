/*
 * Moves a value t toward a target each frame at a rate set by the in or out duration. It maps t
 * through the in or out curve by direction and writes the result to every registered interpolatee.
 * SetTarget starts a run, SetT jumps t and ends any run, and the State setter tells listeners and
 * can reverse the run when a target is reached. GetState and SetState pack t, the target and the
 * state into one byte plus up to two floats. Initialize runs lazily, so the public setters work
 * even before Awake.
 */
using UnityEngine;
using ZaldeLix.Utility;
using System.Collections.Generic;
using ZaldeLix.State;

public sealed class TInterpolator : MonoBehaviour, ITInterpolatee
{
    public bool setTAtStart = true;
    public ExtendedCurve interpolationIn;
    public float durationIn = 0f;
    public ExtendedCurve interpolationOut;
    public float durationOut = 0f;
    public bool autoReverseOnForwardCompletion = false, autoReverseOnBackwardsCompletion = false;
    public AnimatorUpdateMode timeMode = AnimatorUpdateMode.Normal;
    [SerializeField]
    float t;
    public MonoBehaviour[] interpolateeBehaviours;
    List<ITInterpolatee> interpolatees;
    float targetT;
    [ReadOnly, SerializeField]
    TInterpolatorState state;
    public event System.Action<TInterpolator, TInterpolatorState> OnStateChanged
    {
        add { onStateChanged.Subscribe(value); }
        remove { onStateChanged.Unsubscribe(value); }
    }

    SafeAction<TInterpolator, TInterpolatorState> onStateChanged = new SafeAction<TInterpolator, TInterpolatorState>();
    bool initialized;

    public float T
    {
        get { return t; }
        set { SetT(value); }
    }

    public TInterpolatorState State
    {
        get { return state; }
        // Reaching the target snaps t exactly onto it and can start the reverse run; listeners are
        // told before the snap and the auto-reverse happen.
        private set
        {
            if (state == value)
                return;

            state = value;
            InvokeStateChanged();

            if (state == TInterpolatorState.ForwardReached)
            {
                SetT(targetT);
                if (autoReverseOnForwardCompletion)
                    SetTarget(0f);
            }
            else if (state == TInterpolatorState.BackwardsReached)
            {
                SetT(targetT);
                if (autoReverseOnBackwardsCompletion)
                    SetTarget(1f);
            }
        }
    }

    bool IsMoving => t != targetT;

    /// <summary>
    /// Ties count as forward, so at rest the in curve and the in duration are used.
    /// </summary>
    bool IsTargetForward => targetT >= t;

    ExtendedCurve Curve => IsTargetForward ? interpolationIn : interpolationOut;

    /// <summary>
    /// A zero duration gives an infinite speed, and MoveTowards then lands on the target in one
    /// step. Example: durationIn 2 with a 0.02 s frame moves t by 0.01.
    /// </summary>
    float Speed => 1f / (IsTargetForward ? durationIn : durationOut);

    float DeltaTime
    {
        get
        {
            switch (timeMode)
            {
                case AnimatorUpdateMode.Normal:
                    return Time.deltaTime;
                case AnimatorUpdateMode.AnimatePhysics:
                    return Time.fixedDeltaTime;
                case AnimatorUpdateMode.UnscaledTime:
                    return Time.unscaledDeltaTime;
                default:
                    return Time.deltaTime;
            }
        }
    }

    void Awake()
    {
        Initialize();
    }

    public void Initialize()
    {
        if (!initialized)
        {
			initialized = true;
            interpolatees = new List<ITInterpolatee>();
            AddBehaviours();
            targetT = t;
        }
    }

    void Start()
    {
        if (setTAtStart)
        {
            SetInterpolateesT(t);
        }
    }

    void Update()
    {
        // Only the scaled and unscaled modes advance here; AnimatePhysics advances in FixedUpdate
        // with the fixed step.
        switch (timeMode)
        {
            case AnimatorUpdateMode.Normal:
            case AnimatorUpdateMode.UnscaledTime:
                UpdateT();
                break;
        }
    }

    void FixedUpdate()
    {
        switch (timeMode)
        {
            case AnimatorUpdateMode.AnimatePhysics:
                UpdateT();
                break;
        }
    }

    void UpdateT()
    {
        if (!IsMoving)
            return;

        // Read before the move, because once t equals the target the ties-count-as-forward rule
        // would call every arrival forward.
        bool wasForward = IsTargetForward;
        t = Mathf.MoveTowards(t, targetT, Speed * DeltaTime);
        SetInterpolateesT(t);

        if (!IsMoving)
            State = wasForward ? TInterpolatorState.ForwardReached : TInterpolatorState.BackwardsReached;
    }


    public void SetTarget(float targetT)
    {
        Initialize();
        if (this.targetT == targetT)
            return;

        // Direction of the old target. If the new target equals t, the run ends at once and is
        // reported as reached in that old direction. Example: t 0.5 heading to 1, then
        // SetTarget(0.5), gives ForwardReached.
        bool wasForward = IsTargetForward;

        this.targetT = targetT;

        if (!IsMoving)
        {
            State = wasForward ? TInterpolatorState.ForwardReached : TInterpolatorState.BackwardsReached;
            return;
        }

        State = IsTargetForward ? TInterpolatorState.MovingForward : TInterpolatorState.MovingBackwards;
    }

    public void SetT(float t)
    {
        Initialize();
        if (this.t == t && targetT == t)
            return;

        bool wasForward = IsTargetForward;
        // True only when a run was under way and the jump lands on its target, which counts as
        // arriving; any other jump reports Stopped.
        var wasMoving = IsMoving && t == targetT;

        this.t = t;
        targetT = t;

        SetInterpolateesT(this.t);

        if (wasMoving)
            State = wasForward ? TInterpolatorState.ForwardReached : TInterpolatorState.BackwardsReached;
        else
            State = TInterpolatorState.Stopped;
    }

    /// <summary>
    /// Writes t alone, with no interpolatee update or state change; if targetT differs, the next
    /// update moves t toward it.
    /// </summary>
    public void SetTRaw(float t)
    {
        this.t = t;
    }

    public void Stop()
    {
        Initialize();
        // Pins the target to the current t. A running interpolation reports Stopped, while one
        // already at rest returns early with its state unchanged.
        this.SetT(t);
    }

    void AddBehaviours()
    {
        for (int i = 0; i < interpolateeBehaviours.Length; i++)
        {
            var behaviour = interpolateeBehaviours[i];
            if (behaviour != null)
            {
                // Accepts the behaviour itself or an interpolatee component on its object;
                // anything else is logged and skipped.
                var interpolatee = behaviour as ITInterpolatee;

                if (interpolatee == null)
                    interpolatee = behaviour.GetComponent<ITInterpolatee>();

                if (interpolatee != null)
                    AddInterpolatee(interpolatee);
                else
                    this.Error($"{behaviour} is not and does not contain an interpolatee.");
            }
        }
    }

    public void AddInterpolatee(ITInterpolatee interpolatee)
    {
        interpolatees.Add(interpolatee);
    }

    void SetInterpolateesT(float t)
    {
        // The curve is evaluated once per call, picked by the current direction, and the same
        // value goes to each interpolatee.
        float curveEntry = Curve.Get(t);
        for (int i = 0; i < interpolatees.Count; i++)
        {
            var interpolatee = interpolatees[i];
            interpolatee.T = curveEntry;
        }
    }

    #region Save State
    public void GetState(ZaldeLix.State.IWriter writer)
    {
        byte t_state = 0;
        // Flags: bit 0 means t is exactly 0 or 1, bit 1 means t is nonzero, bit 2 means moving,
        // and bits 3 and 4 are the same pair for the target; State is packed into the same byte.
        bool atBounds = t == 0 || t == 1;
        t_state = BooleanPacker.Set(t_state, 0, atBounds);
        t_state = BooleanPacker.Set(t_state, 1, t != 0 ? true : false);

        bool moving = IsMoving;
        t_state = BooleanPacker.Set(t_state, 2, moving);

        bool targetAtBounds = targetT == 0 || targetT == 1;
        t_state = BooleanPacker.Set(t_state, 3, targetAtBounds);
        t_state = BooleanPacker.Set(t_state, 4, targetT != 0 ? true : false);

        t_state = BooleanPacker.Set(t_state, 5, 3, (byte)State);

        writer.Write(t_state);

        // A float follows only for in-between values, and the target only while moving. Example: t
        // 0.25 moving toward 1 writes the byte and one float.
        if (!atBounds)
            writer.Write(t);

        if (moving)
        {
            if (!targetAtBounds)
                writer.Write(targetT);
        }
    }

    public void SetState(ZaldeLix.State.IReader reader)
    {
        byte t_state = reader.ReadByte();

        if (BooleanPacker.Get(t_state, 0))
            t = BooleanPacker.Get(t_state, 1) ? 1f : 0;
        else
            t = reader.ReadSingle();

        // A saved rest state wrote no target, so in that case targetT is set equal to t.
        if (BooleanPacker.Get(t_state, 2))
        {
            if (BooleanPacker.Get(t_state, 3))
                targetT = BooleanPacker.Get(t_state, 4) ? 1f : 0;
            else
                targetT = reader.ReadSingle();
        }
        else targetT = t;

        // Assigned to the field, not the State property, so loading raises no event and triggers
        // no snap or auto-reverse.
        state = (TInterpolatorState)BooleanPacker.Get(t_state, 5, 3);

        SetInterpolateesT(t);
    }
    #endregion

    void InvokeStateChanged()
    {
        onStateChanged.Invoke(this, state);
    }
}
