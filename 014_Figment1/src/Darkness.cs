/*
 * Drives one pooled darkness wave. Activate places it at the path start and arms a wait;
 * FixedUpdate then steps the Wait, Moving and Completed states along the path, and Update fades
 * the visual from the same progress value. When the end is reached, the spawner's callback runs
 * and the wave returns itself to the pool. ResetDarkness instead fades it out quickly before
 * freeing it. GetState and SetState save and restore the state, the progress and the reset flag.
 */
using System;

using UnityEngine;

using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;

[SelectionBase]
public sealed class Darkness : MonoBehaviour, IPoolable, IState
{
    private enum State
    {
        None,
        Wait,
        Moving,
        Completed
    }

    public ControlledTransform controlledTransform;
    public DarknessColliders colliderController;
    public DarknessWaveAppearance darknessAppearance;
    public ControlledAudioSource audio;

    private State state = State.None;
    private bool willReset = false;
    private float fadeT = 0f;
    private float moveT = 0f;
    private float initTime = 0f;
    private ExtendedCurve fadeCurve;
    private DarknessSpawner.DarknessData data;
    private SafeAction<Darkness> onPathEnd = new SafeAction<Darkness>();

    /// <summary>
    /// Progress per second: a durationForward of 4 takes moveT from 0 to 1 in 4 seconds.
    /// </summary>
    private float Speed { get { return 1f / data.durationForward; } }

    public void ResetDarkness()
    {
        willReset = true;
    }

    private void Update()
    {
        if (data == null) return;

        if (willReset)
        {
            // The check comes before the decrement, so the wave is freed on the frame after fadeT
            // drops below zero. Starting from 1 and fading at 5 per second, that takes about 0.2
            // seconds.
            if (fadeT < 0f)
                PoolManager.Free(this);
            fadeT -= Time.deltaTime * 5f;
        }
        else
        {
            if (data.fadeCurve == null) return;
            // Opacity follows the raw path progress moveT, not the interpolated position.
            fadeT = data.fadeCurve.Get(moveT);
        }

        darknessAppearance.SetT(fadeT);
    }

    private void FixedUpdate()
    {
        switch (state)
        {
            case State.Wait:
                DoWait();
                break;
            case State.Moving:
                DoMovement();
                break;
            case State.Completed:
                DoCompleted();
                break;
        }
    }

    private void DoCompleted()
    {
        // State goes to None before the callback, so no later FixedUpdate repeats the completion.
        state = State.None;
        onPathEnd.Invoke(this);
        PoolManager.Free(this);
    }

    private void DoMovement()
    {
        moveT = MathUtility.MoveTowards(moveT, 1f, Speed * Time.deltaTime);

        float interpolationT = data.interpolationForward.Get(moveT);
        controlledTransform.Position = Vector3.Lerp(data.points.start.position, data.points.end.position, interpolationT);

        // Completion depends on the curve output reaching 1, not on moveT itself.
        if (interpolationT >= 1f)
        {
            state = State.Completed;
        }
    }

    private void DoWait()
    {
        // The delay counts from the initTime recorded in Activate.
        if (Time.time > data.delayForward + initTime)
        {
            state = State.Moving;
            moveT = 0f;
        }
    }

    public void Activate(DarknessSpawner.DarknessData data, Action<Darkness> pathEndCallback)
    {
        audio.Play();
        initTime = Time.time;
        willReset = false;
        this.data = data;
        // The normalized travel direction faces the wave and orients
        // the blocker casts.
        Vector3 start = data.points.start.position, direction = (data.points.end.position - start).normalized;
        transform.position = start;
        transform.forward = direction;

        state = State.Wait;
        // Free clears these subscribers, so after a free only the callback from the next Activate
        // remains.
        onPathEnd.Subscribe(pathEndCallback);
        darknessAppearance.Setup(data.blockers, data.blockerScales, data.size, data.shadowOffset);
        darknessAppearance.SetT(0f);
        fadeCurve = data.fadeCurve;

        if (colliderController != null)
        {
            colliderController.Setup(direction, data);
        }
    }

    public void Allocate() { }

    public void Free()
    {
        audio.Stop();
        colliderController.Free();
        onPathEnd.Clear();
    }

    public void SetState(IReader reader)
    {
        // The read order mirrors GetState: the state byte first; then the progress and the packed
        // reset flag, only when the state is not None; then the audio and collider state.
        state = (State)reader.ReadByte();

        if (state != State.None)
        {
            moveT = reader.ReadSingle();

            BooleanReader flags = new BooleanReader(reader);
            willReset = flags.Read();
        }

        audio.SetState(reader);
        colliderController.SetState(reader);
    }

    public void GetState(IWriter writer)
    {
        writer.WriteByte((byte)state);

        if (state != State.None)
        {
            writer.Write(moveT);

            BooleanWriter flags = new BooleanWriter(writer);
            flags.Write(willReset);
            flags.Close();
        }

        audio.GetState(writer);
        colliderController.GetState(writer);
    }
}
