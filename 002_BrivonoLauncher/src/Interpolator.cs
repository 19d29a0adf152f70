/*
 * Moves a progress value t toward a target over unscaled time, pushing the eased value to each
 * registered IInterpolatee on every frame it moves. Forward moves use interpolationIn and
 * durationIn; backward moves use the Out pair. Arriving at an end raises OnStateChanged and
 * completes the task from SetTarget, with true for forward or false for backward. SetT and Stop
 * jump at once and cancel a move. Initialize runs from Awake or from the first public call,
 * whichever is earlier.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher {

  sealed class Interpolator : MonoBehaviour, IDisposable
  {
    [SerializeField] Interpolation interpolationIn = Interpolation.CircularEaseIn;
    [SerializeField] float durationIn = 0.1f;
    [SerializeField] Interpolation interpolationOut = Interpolation.CircularEaseOut;
    [SerializeField] float durationOut = 0.1f;
    bool setTAtStart = true;
    /// <summary>
    /// Each entry may be an IInterpolatee itself or an object carrying one; null entries and
    /// objects with neither are skipped.
    /// </summary>
    [SerializeField] MonoBehaviour[] interpolateeBehaviours;
    [SerializeField] InterpolatorState state;

    public event Action<Interpolator, InterpolatorState> OnStateChanged;
    System.Collections.Generic.List<IInterpolatee> interpolatees;
    bool initialized;

    float t;
    float targetT;
    public InterpolatorState State
    {
      get => state;
      private set {
        if (state == value)
          return;

        state = value;
        InvokeStateChanged();
        // Snaps t to the exact end after the event fires and the pending task completes; SetT
        // returns early when already there.
        if (state == InterpolatorState.ForwardReached)
          SetT(1);
        else if (state == InterpolatorState.BackwardsReached)
          SetT(0);
      }
    }

    bool IsMoving => t != targetT;
    /// <summary>
    /// Also true when t equals targetT, so a resting interpolator evaluates with interpolationIn.
    /// </summary>
    bool IsTargetForward => targetT >= t;
    Interpolation Curve => IsTargetForward ? interpolationIn : interpolationOut;
    /// <summary>
    /// A duration of 0.1 gives speed 10 per second, so a full 0-to-1 move takes 0.1 s whatever the
    /// time scale. A duration of 0 gives infinite speed, finishing in one frame.
    /// </summary>
    float Speed => 1f / (IsTargetForward ? durationIn : durationOut);
    float DeltaTime => Time.unscaledDeltaTime;

    void Awake()
    {
      Initialize();
    }

    void Initialize()
    {
      if(initialized)
        return;

      initialized = true;
      interpolatees = new System.Collections.Generic.List<IInterpolatee>();
      AddBehaviours();
      targetT = t;
    }

    void Start()
    {
      if(setTAtStart)
        SetInterpolateesT(t);
    }

    void Update()
    {
      UpdateT();
    }

    void UpdateT()
    {
      if (!IsMoving)
        return;

      // Direction is captured before moving. Once t equals targetT, IsTargetForward reads true,
      // which would report a backward arrival as forward.
      var forward = IsTargetForward;
      t = Mathf.MoveTowards(t, targetT, Speed * DeltaTime);
      SetInterpolateesT(t);
      if (!IsMoving)
        State = forward ? InterpolatorState.ForwardReached : InterpolatorState.BackwardsReached;
    }

    TaskCompletionSource<bool> tcs;

    public Task SetTarget(bool active)
    {
      return SetTarget(active ? 1 : 0);
    }

    public Task SetTarget(float targetT)
    {
      Initialize();
      if (this.targetT == targetT && !IsMoving)
        return Task.CompletedTask;

      // Calls made while a move is pending share one task, which resolves on the next arrival.
      if (tcs == null) {
        tcs = new TaskCompletionSource<bool>();
      }

     this.targetT = targetT;

      var forward = IsTargetForward;
      if (!IsMoving) {
        State = forward ? InterpolatorState.ForwardReached : InterpolatorState.BackwardsReached;
        return Task.CompletedTask;
      }

      State = IsTargetForward ? InterpolatorState.MovingForward : InterpolatorState.MovingBackwards;
      return tcs.Task;
    }

    public void SetT(float t)
    {
      Initialize();
      if (this.t == t && targetT == t)
        return;

      var forward = IsTargetForward;
      // Landing exactly on the active target mid-move reports arrival. Any other jump reports
      // Stopped and leaves pending tasks unresolved.
      var reachedTarget = IsMoving && t == targetT;
      this.t = t;
      targetT = t;
      SetInterpolateesT(this.t);
      if(reachedTarget)
        State = forward ? InterpolatorState.ForwardReached : InterpolatorState.BackwardsReached;
      else
        State = InterpolatorState.Stopped;
    }

    public void Stop()
    {
      Initialize();
      SetT(t);
    }

    void AddBehaviours()
    {
      foreach(var behaviour in interpolateeBehaviours) {
        if(behaviour != null) {
          var interpolatee = behaviour as IInterpolatee;
          if(interpolatee == null)
            interpolatee = behaviour.GetComponent<IInterpolatee>();

          if(interpolatee != null)
            AddInterpolatee(interpolatee);
        }
      }
    }
    void AddInterpolatee(IInterpolatee interpolatee)
    {
      interpolatees.Add(interpolatee);
    }

    void SetInterpolateesT(float tValue)
    {
      var curve = Curve;
      var newT = curve.Get(tValue);
      foreach (var i in interpolatees) {
        i.T = newT;
      }
    }

    void InvokeStateChanged()
    {
      OnStateChanged?.Invoke(this, state);
      switch (state) {
        case InterpolatorState.ForwardReached:
          SetResult(true);
          break;
        case InterpolatorState.BackwardsReached:
          SetResult(false);
          break;
      }

      void SetResult(bool r)
      {
        // Clearing the source makes the next SetTarget create a fresh task.
        tcs?.TrySetResult(r);
        tcs = null;
      }
    }

    public void Dispose()
    {
      SetT(0f);
    }
  }
}
