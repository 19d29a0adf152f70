/*
 * Playback starts with a cross-fade on the configured layer and sets isWaitingForExit.
 * HandleAnimatorStateChanged, subscribed in Start, watches for a transition leaving that state on
 * that layer, then fires onAnimationDone once and records wasTriggered. Propagate passes that
 * recorded outcome to the receivers, and both flags are saved in one byte.
 */
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a specific animator state using a pingable, and notifies the <see cref="onAnimationDone"/> after the 
/// specific state has finished, usually after receiving exit trasition.
/// Upon deactivation, it stops playing said state.
/// </summary>
public sealed class AnimatorStatePingable : PingableStateBehaviour
{
    public ControlledAnimator controlledAnimator;
    public int layer;
    public string state;
    public float crossFadeDuration = 0.1f;
    public BehaviourTriggerCollection onAnimationDone = new BehaviourTriggerCollection("On Animation Done");

    private int stateHash;
    /// <summary>
    /// Once set to true, only SetState can change wasTriggered, so Propagate keeps reporting the
    /// done event after it has fired.
    /// </summary>
    private bool wasTriggered;
    private bool isWaitingForExit;

    private void Awake()
    {
        stateHash = Animator.StringToHash(state);
        isWaitingForExit = false;
    }

    protected override void Start()
    {
        base.Start();
        // Must run before the HasState check and the event subscription below, because both
        // dereference controlledAnimator.
        this.LoadAnimator();
        if (!controlledAnimator.HasState(layer, stateHash))
        {
            this.Error("Animator of {0} is missing state: {1}", this.name, state);
        }
        this.controlledAnimator.OnAnimatorStateChanged += this.HandleAnimatorStateChanged;
        ActivatableManager.RegisterSender(this);
    }

    private void LoadAnimator()
    {
        if (controlledAnimator == null)
        {
            this.Warning("Animator of {0} should be set.", this.name);
            controlledAnimator = CachedTransform.GetComponentInAncestor<ControlledAnimator>();
            if (controlledAnimator == null)
            {
                // Second fallback: any ControlledAnimator below this object's grandparent. This
                // requires the transform to have both a parent and a grandparent.
                controlledAnimator = GetComponent<Transform>().parent.parent.GetComponentInChildren<ControlledAnimator>();
            }
        }
    }

    private void HandleAnimatorStateChanged(int layer, int origin, int destination)
    {
        if (!isWaitingForExit)
        {
            return;
        }

        if (this.layer == layer)
        {
            // Only the origin of a transition counts, so leaving the state, not entering it, means
            // done. Example: a ping plays state S, and when the animator moves from S to any other
            // state on the same layer, the event fires.
            if (stateHash == origin)
            {
                // Cleared before Invoke so that a later transition out of the same state cannot
                // fire the event again.
                isWaitingForExit = false;
                onAnimationDone.Invoke(this, true, 0f);
                wasTriggered = true;
            }
        }
    }

    public override void Propagate()
    {
        onAnimationDone.Propagate(this, wasTriggered, 0);
    }

    public override void Ping(ErrorLessStateBehaviour sender, PingParameter parameter, float animationDelay, int index)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
            case PingParameterType.Bool:
                base.Ping(sender, parameter, animationDelay, index);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                SetPlaying(true);
                break;
            case PingParameterType.Bool:
                SetPlaying(parameter.boolParameter);
                break;
            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override System.Collections.Generic.IEnumerable<IActivationNode> Receivers
    {
        get
        {
            return this.onAnimationDone.Receivers;
        }
    }

    private void SetPlaying(bool play)
    {
        if (play)
        {
            // Cross-fades in starting at normalized time 0, so pinging again restarts the state
            // from its beginning.
            controlledAnimator.CrossFade(stateHash, crossFadeDuration, layer, 0.0f);
        }
        else if (isWaitingForExit)
        {
            controlledAnimator.Stop(layer);
        }

        isWaitingForExit = play;
    }

    public override void SetState(ZaldeLix.State.IReader reader)
    {
        var packedData = reader.ReadByte();
        wasTriggered = BooleanPacker.Get(packedData, 0);
        isWaitingForExit = BooleanPacker.Get(packedData, 1);
    }

    public override void GetState(ZaldeLix.State.IWriter writer)
    {
        byte packedData = 0;
        packedData = BooleanPacker.Set(packedData, 0, wasTriggered);
        packedData = BooleanPacker.Set(packedData, 1, isWaitingForExit);
        writer.Write(packedData);
    }
}
