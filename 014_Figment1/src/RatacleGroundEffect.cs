/*
 * Pooled ground effect that grows in through an interpolator when allocated, shows a few randomly
 * turned cracks and plays particles. When hidden, it shrinks back and returns itself to the pool
 * after a delay. A hide requested before the grow-in finishes is deferred until the interpolator
 * reports ForwardReached. Its flags, delay and interpolator state can be saved and restored.
 */
using System;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class RatacleGroundEffect : MonoBehaviour, IPoolable
{
    public Transform[] cracks;
    public int bonusCracks = 2;
    public TInterpolator interpolator;
    public ParticleSystem particles;

    /// <summary>
    /// Seconds still to wait once freeMe is set; counted down in Update.
    /// </summary>
    private float freeWait;
    private bool freeMe;

    private Sequence<Transform> crackSequence;
    private bool waitForHiding;
    private bool forwardReached;

    private void Awake()
    {
        crackSequence = new Sequence<Transform>(cracks);
    }

    private void Update()
    {
        if(freeMe)
        {
            // Counts down only after BackwardsReached. For example, Hide(0.5) with a particle
            // duration of 2 frees the effect about 2.5 s after the shrink ends.
            if((freeWait -= Time.deltaTime) < 0)
            {
                freeMe = false;
                PoolManager.Free(this);
            }
        }
    }

    public void Hide(float timer = 0)
    {
        if(!forwardReached)
        {
            // The deferred call comes from HandleInterpolatorStateChanged as Hide(), so it runs
            // with a timer of 0.
            waitForHiding = true;
            return;
        }

        freeWait = timer;

        interpolator.SetTarget(0);
        if(particles != null)
        {
            ParticleSystemHelper.StopNonAlloc(particles, true, ParticleSystemStopBehavior.StopEmitting);
            // Adds time so that already emitted particles can play out before the object is
            // pooled.
            freeWait += particles.duration;
        }
    }

    private void EnableCracks()
    {
        int i;
        for(i = 0; i < cracks.Length; i++)
        {
            cracks[i].gameObject.SetActive(false);
        }

        for(i = 0; i < bonusCracks; i++)
        {
            Transform crack = crackSequence.Get(SequenceMode.Sequential);
            // Unity's integer Range excludes the maximum, giving -360..359. Rotate adds this to
            // the crack's previous rotation, so angles accumulate across reuses.
            int angle = UnityEngine.Random.Range(-360, 360);
            crack.Rotate(Vector3.up, angle, Space.World);
            crack.gameObject.SetActive(true);
        }
    }

    void IPoolable.Allocate()
    {
        waitForHiding = false;
        freeMe = false;
        forwardReached = false;

        EnableCracks();

        interpolator.SetT(0);
        // Unsubscribed in Free, so a pooled instance does not hold the handler twice.
        interpolator.OnStateChanged += HandleInterpolatorStateChanged;
        interpolator.SetTarget(1);


        if(particles != null)
        {
            ParticleSystemHelper.ClearNonAlloc(particles, true);
            ParticleSystemHelper.PlayNonAlloc(particles, true);
        }
    }

    private void HandleInterpolatorStateChanged(TInterpolator changedInterpolator, TInterpolatorState state)
    {
        if(state == TInterpolatorState.BackwardsReached)
        {
            freeMe = true;
        }

        if(state == TInterpolatorState.ForwardReached)
        {
            forwardReached = true;

            if(waitForHiding)
            {
                Hide();
            }
        }
    }

    void IPoolable.Free()
    {
        interpolator.OnStateChanged -= HandleInterpolatorStateChanged;
    }

    public void SetState(IReader reader)
    {
        // Must read in the same order GetState writes: flag byte (bits 0–2), then freeWait, then
        // the interpolator's own state.
        byte packer = reader.ReadByte();

        freeMe = BooleanPacker.Get(packer, 0);
        waitForHiding = BooleanPacker.Get(packer, 1);
        forwardReached = BooleanPacker.Get(packer, 2);

        freeWait = reader.ReadSingle();

        interpolator.SetState(reader);
    }

    public void GetState(IWriter writer)
    {
        byte packer = 0;

        packer = BooleanPacker.Set(packer, 0, freeMe);
        packer = BooleanPacker.Set(packer, 1, waitForHiding);
        packer = BooleanPacker.Set(packer, 2, forwardReached);

        writer.Write(packer);
        writer.Write(freeWait);

        interpolator.GetState(writer);
    }
}
