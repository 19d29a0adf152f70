using System.Collections.Generic;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using UnityEngine;

/// <summary>
///     <para>Pingable behaviour that triggers targets on intervals.</para>
/// 	<para>Targets trigger on tick.</para>
/// 	<para>Can be started/stopped/paused.</para>
/// 	<para>Can receive Bool, Int, and PlayControls pings.</para>
/// 	<para>Bool message determines whether this Pingable behaviour is transmitting or not.</para>
/// 	<para>Int message sets the interval time in seconds.</para>
/// 	<para>PlayControls message determines whether this pingable is started, stopped, or paused.</para>
/// </summary>
public class PingableTimer : PingableStateBehaviour
{
    /// <summary>
    /// Floor for delay, so the tick count division in Update can never be by zero.
    /// </summary>
    protected const float MIN_DELAY = 0.001f;

    /// <summary>
    ///     Targets to call each tick.
    /// </summary>
    [Tooltip("Targets to call each tick.")]
    public BehaviourTriggerCollection targets = new BehaviourTriggerCollection("Tick");

    /// <summary>
    ///     True if this Pingable should transmit to its targets.
    /// </summary>
    [Tooltip("True if this Pingable should transmit to its targets.")]
    public bool transmit = true;

    /// <summary>
    ///     Delay in seconds between each tick.
    /// </summary>
    [Tooltip("Delay in seconds between each tick.")]
    public float delay = 1f;

    protected PlayControls playState;

    /// <summary>
    /// While paused, this holds lastTime minus Time.time, the offset of the last tick from now,
    /// which is zero or negative.
    /// </summary>
    protected float pauseOffset;

    /// <summary>
    /// The time the last whole tick fell due. It moves forward by whole delays only, so the
    /// leftover fraction carries into the next frame.
    /// </summary>
    protected float lastTime;

    /// <summary>
    ///     Whether <see cref="targets" /> were invoked this tick or not.
    /// </summary>
    protected bool wasInvoked;

    private void Awake()
    {
        // Timers always start stopped; only a Play ping or loaded state starts them.
        playState = PlayControls.Stop;
        delay = Mathf.Max(delay, MIN_DELAY);
    }

    protected override void Start()
    {
        base.Start();

        ActivatableManager.RegisterSender(this);
    }

    protected virtual void Update()
    {
        if (playState != PlayControls.Play)
        {
            return;
        }

        // Several delays can pass in one frame: with delay 0.25 and a 0.6 second gap, ticks is 2
        // and lastTime advances by 0.5, leaving 0.1 for the next frame.
        int ticks = Mathf.FloorToInt((Time.time - lastTime) / delay);
        lastTime += ticks * delay;

        // When transmit is off, the ticks are still used up, so turning it back on does not fire
        // the missed ticks.
        if (transmit)
        {
            for (int time = 0; time < ticks; time++)
            {
                targets.Invoke(this);
            }

            // Set even when ticks is 0, so it becomes true on the first frame of playing with
            // transmit on.
            wasInvoked = true;

            Tick();
        }
    }

    /// <summary>
    ///     Empty method. Override to call something on tick.
    /// </summary>
    protected virtual void Tick() {}

    public override void Propagate() =>
        targets.Propagate(this, wasInvoked);

    /// <summary>
    ///     Sets the play controls state to the given state, and properly sets <see cref="lastTime" /> and
    ///     <see cref="pauseOffset" />.
    /// </summary>
    /// <param name="newState">The new play controls state to set.</param>
    protected virtual void SetPlayState(PlayControls newState)
    {
        if (newState == playState)
        {
            return;
        }

        switch (newState)
        {
            case PlayControls.Play:
                // Restarting from Stop begins a fresh interval from now; resuming from Pause adds
                // the stored offset, which is zero or negative, so the time already waited before
                // the pause still counts.
                lastTime = Time.time;
                if (playState == PlayControls.Pause)
                {
                    lastTime += pauseOffset;
                }

                break;

            case PlayControls.Pause:
                pauseOffset = lastTime - Time.time;
                break;

            case PlayControls.Stop:
                // Only the offset is cleared; lastTime is reset on the next Play.
                pauseOffset = 0;
                break;
        }

        playState = newState;
    }

    public override void AppearPinged(ErrorLessStateBehaviour sender, PingParameter parameter)
    {
        switch (parameter.parameterType)
        {
            case PingParameterType.None:
                // A plain ping toggles transmit rather than setting it.
                transmit = !transmit;
                break;

            case PingParameterType.Bool:
                transmit = parameter.boolParameter;
                break;

            case PingParameterType.PlayControls:
                SetPlayState(parameter.playControlsParameter);
                break;

            default:
                LogWrongTypeError(parameter);
                break;
        }
    }

    public override void SetState(IReader reader)
    {
        // The field order must match GetState: the state byte, the flag byte, then one float only
        // for Play or Pause.
        playState = (PlayControls) reader.ReadByte();
        byte bits = reader.ReadByte();
        wasInvoked = BooleanPacker.Get(bits, 0);
        transmit = BooleanPacker.Get(bits, 1);

        switch (playState)
        {
            case PlayControls.Play:
                // Play stores lastTime relative to the clock, so the timer keeps its place in the
                // interval across a change in Time.time.
                lastTime = Time.time + reader.ReadSingle();
                break;

        case PlayControls.Pause:
                pauseOffset = reader.ReadSingle();
                break;
        }
    }

    public override void GetState(IWriter writer)
    {
        writer.WriteByte((int) playState);
        byte bits = 0;
        bits = BooleanPacker.Set(bits, 0, wasInvoked);
        bits = BooleanPacker.Set(bits, 1, transmit);
        writer.Write(bits);

        switch (playState)
        {
            case PlayControls.Play:
                writer.Write(lastTime - Time.time);
                break;

            case PlayControls.Pause:
                writer.Write(pauseOffset);
                break;
        }
    }

    public override IEnumerable<IActivationNode> Receivers => targets.Receivers;
}
