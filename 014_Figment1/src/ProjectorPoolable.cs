/*
 * A pooled, spinning projector whose fades run through a set of interpolators. Activate drives
 * them all to 1 and starts an optional lifetime countdown in Update, which then calls Deactivate
 * to drive them back to 0. Completion notices are counted across interpolators, and the public
 * events fire once the count reaches the interpolator total. Reaching the backward end can also
 * hand the object back to the pool. While the object is allocated, a save load frees it.
 */
using System;
using ZaldeLix;
using ZaldeLix.Identifiable;
using ZaldeLix.State;
using ZaldeLix.Utility;
using UnityEngine;

public sealed class ProjectorPoolable : MonoBehaviour, IPoolable
{
    private const string PROJECTOR_TEX_VARIABLE = "_ShadowTex";

    public Projector projector;
    public Texture2D texture;

    public TInterpolator[] interpolators;
    public float rotationSpeed;
    
    public bool freeSelfOnComplete = true;
    
    public event Action OnForwardReached {
        add => onForwardReached.Subscribe(value);
        remove => onForwardReached.Unsubscribe(value);
    }
    
    public event Action OnBackwardsReached {
        add => onBackwardsReached.Subscribe(value);
        remove => onBackwardsReached.Unsubscribe(value);
    }
    
    private SafeAction onForwardReached = new SafeAction();
    private SafeAction onBackwardsReached = new SafeAction();

    private int reachedForward;
    private int reachedBackwards;
    
    private float lifeTime;

    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    private void Awake()
    {
        // Copying the material gives each pooled instance its own copy, so SetTexture and Allocate
        // don't change the material shared by other projectors.
        projector.material = Instantiate(projector.material);
        for (int i = 0; i < interpolators.Length; i++)
        {
            interpolators[i].OnStateChanged += OnInterpolatorStateChanged;
        }
    }
    
    /// <summary>
    /// This counts notifications rather than distinct interpolators; for example, with 3
    /// interpolators the third ForwardReached raises OnForwardReached. SetTarget and Free reset
    /// both counters.
    /// </summary>
    private void OnInterpolatorStateChanged(TInterpolator interpolator, TInterpolatorState state)
    {
        switch (state)
        {
            case TInterpolatorState.ForwardReached:
                reachedForward++;
                break;
            case TInterpolatorState.BackwardsReached:
                reachedBackwards++;
                break;
        }
        
        // State for success
        if (reachedForward >= interpolators.Length)
        {
            onForwardReached.Invoke();
            // The counter is cleared after the event, so a later forward run can fire the event
            // again.
            reachedForward = 0;
            return;
        }
        
        // State for failure
        if (reachedBackwards >= interpolators.Length)
        {
            onBackwardsReached.Invoke();
            reachedBackwards = 0;
            // This is the only place the object returns itself to the pool on completion; clearing
            // freeSelfOnComplete leaves freeing to the caller.
            if(freeSelfOnComplete) PoolManager.Free(gameObject);
        }
    }

    private void Update()
    {
        transform.Rotate(Vector3Utility.up, rotationSpeed * Time.deltaTime);

        // A lifetime of 0 or less means no countdown, and the projector stays on until Deactivate
        // is called.
        if (lifeTime > 0f)
        {
            lifeTime -= Time.deltaTime;
            if (lifeTime <= 0f)
            {
                Deactivate();
            }
        }
    }

    public void SetTarget(float t)
    {
        // The counters are cleared so progress from a previous direction can't add to the new run.
        reachedForward = 0;
        reachedBackwards = 0;
        for (int i = 0; i < interpolators.Length; i++)
        {
            interpolators[i].SetTarget(t);
        }
    }
    
    public void Activate(float lifeTime)
    {
        SetTarget(1f);
        this.lifeTime = lifeTime;
    }
    
    public void Deactivate()
    {
        SetTarget(0f);
    }

    public void SetAutoReverse(bool state)
    {
        for (int i = 0; i < interpolators.Length; i++)
        {
            interpolators[i].autoReverseOnForwardCompletion = state;
        }
    }
    
    public void SetFadeInTime(float time)
    {
        for (int i = 0; i < interpolators.Length; i++)
        {
            interpolators[i].durationIn = time;
        }
    }
    
    public void SetFadeOutTime(float time)
    {
        for (int i = 0; i < interpolators.Length; i++)
        {
            interpolators[i].durationOut = time;
        }
    }

    public void SetTexture(Texture2D tex)
    {
        projector.material.SetTexture(PROJECTOR_TEX_VARIABLE, tex);
    }
    
    #region IPoolable
    /// <summary>
    /// Assigning mainTexture from the serialized texture on every allocation resets any texture
    /// that SetTexture gave an earlier use.
    /// </summary>
    public void Allocate()
    {
        projector.material.mainTexture = texture;
        SaveManager.OnPostLoad += HandlePostLoad;
    }

    private void HandlePostLoad()
    {
        PoolManager.Free(this);
    }

    public void Free()
    {
        reachedForward = 0;
        reachedBackwards = 0;
        for (int i = 0; i < interpolators.Length; i++)
        {
            // Snapping each interpolator to 0 makes a reused instance start from the beginning
            // instead of wherever its last fade stopped.
            interpolators[i].SetT(0f);
        }
        // This pairs with the subscription in Allocate, so freed instances don't react to later
        // loads.
        SaveManager.OnPostLoad -= HandlePostLoad;
    }
    #endregion
}
